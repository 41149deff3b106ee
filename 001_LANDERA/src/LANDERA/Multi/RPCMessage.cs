/*
 * Packs a remote call (a method name plus its arguments) into a JSON object, DES-encrypts it, and
 * on the other side rebuilds the name and typed arguments. Build writes each argument as
 * "type@value" text so its type survives JSON. Serialize or SerializeToString then encrypts
 * JsonData, and Deserialize or DeserializeFromString decrypts it and passes the text to Parse,
 * which rebuilds Args. The byte form only adds a raw UTF-16 copy around the encrypted string, so
 * Serialize output must go to Deserialize and string output to DeserializeFromString.
 */
using Procurios.Public;
using System.Collections;
using System.Collections.Generic;


namespace LANDERA.Multi
{
    // 클라이언트에서 주고 받는 메시지 형식을 정의.
    public class RPCMessage
    {
        public string JsonData;
        public string MethodName;

        /// <summary>
        /// Used by Parse, which fills the fields itself.
        /// </summary>
        public RPCMessage() { }

        /// <summary>
        /// Builds the wire JSON. Null args becomes an empty list so the data field is always
        /// present, which Parse requires.
        /// </summary>
        private RPCMessage(string methodName, ArrayList args)
        {
            if (args == null)
            {
                args = new ArrayList();
            }
            MethodName = methodName;

            Hashtable hashtable = new Hashtable();
            hashtable.Add(_kDATA_FIELD, args);
            hashtable.Add(_kMETHOD_FIELD, methodName);

            // e.g. "RPC_Start" with no args gives an object with "JsonDatas" as [] and
            // "TargetMethod" as "RPC_Start"; key order is left to the Hashtable.
            JsonData = JSON.JsonEncode(hashtable, false);
        }

        /// <summary>
        /// Every argument must be non-null, since its runtime type name is written out; e.g.
        /// ("Bob", true) become "System.String@Bob" and "System.Boolean@True". Only the types in
        /// Parse's switch come back typed on the receiving side.
        /// </summary>
        public static RPCMessage Build(string methodName, params object[] args)
        {
            ArrayList argList = new ArrayList();
            foreach (var arg in args)
            {
                argList.Add(GetTypeValueFormat(arg));
            }

            RPCMessage rpcmsg = new RPCMessage(methodName, argList);
            // Keeps the caller's original objects so the sender's ToString can show them; a
            // receiver gets Args from Parse instead.
            rpcmsg.Args = args;

            if (global::Config.IsDebug == true)
                Debug.Log(string.Format("Build:{0}", rpcmsg.ToString()));

            return rpcmsg;
        }

        /// <summary>
        /// The caller's objects after Build, the rebuilt values after a complete Parse, or null
        /// when Parse stopped early.
        /// </summary>
        public object[] Args
        {
            get;
            set;
        }

        /// <summary>
        /// Encrypts JsonData, then copies the encrypted string's UTF-16 units as bytes; Deserialize
        /// undoes both steps in reverse order.
        /// </summary>
        public static byte[] Serialize(RPCMessage msg)
        {
            string encryptValue = WELROFEN.Security.Cryptography.Inst.Encrypt_DES(msg.JsonData);

            return ConvertToBytes(encryptValue);
        }

        public static RPCMessage Deserialize(byte[] datas)
        {
            string decryptValue = WELROFEN.Security.Cryptography.Inst.Decrypt_DES(ConvertToString(datas));

            return Parse(decryptValue);
        }

        /// <summary>
        /// Same encryption without the byte copy; pair it with DeserializeFromString.
        /// </summary>
        public static string SerializeToString(RPCMessage msg)
        {
            string encryptValue = WELROFEN.Security.Cryptography.Inst.Encrypt_DES(msg.JsonData);

            return encryptValue;
        }

        public static RPCMessage DeserializeFromString(string datas)
        {
            string decryptValue = WELROFEN.Security.Cryptography.Inst.Decrypt_DES(datas);

            return Parse(decryptValue);
        }

        /// <summary>
        /// Any malformed input returns a message holding only JsonData, with MethodName and Args
        /// left null, so callers must check them; those early returns also skip the debug log.
        /// </summary>
        private static RPCMessage Parse(string jsonData)
        {
            RPCMessage result = new RPCMessage();
            result.JsonData = jsonData;

            object decodedJsonPkt = JSON.JsonDecode(jsonData);
            if (decodedJsonPkt == null)
            {
                return result;
            }

            Hashtable hashtable = decodedJsonPkt as Hashtable;
            if (hashtable == null || hashtable.ContainsKey(_kDATA_FIELD) == false || hashtable.ContainsKey(_kMETHOD_FIELD) == false)
            {
                return result;
            }

            ArrayList argList = hashtable[_kDATA_FIELD] as ArrayList;
            if (argList == null)
            {
                return result;
            }

            result.MethodName = hashtable[_kMETHOD_FIELD] as string;

            // 아규먼트들을 Json에서 꺼내서 형변환해서 만듦.
            result.Args = new object[argList.Count];
            for (int i = 0; i < argList.Count; i++)
            {
                System.Type type;
                object value;
                if (TryGetTypeValue(argList[i], out type, out value) == true)
                {
                    // Type names outside this list leave the slot null; "System.Object" keeps the
                    // raw text after the separator.
                    switch (type.ToString())
                    {
                        // 정수는 Json으로 주고 받을시 그냥 Int인데 Float으로 넘겨주면 타입이 달라도 클 유실 없이 진행 되니 float캐스트로 알아서 넘을 것임.
                        case "System.Byte":
                            result.Args[i] = System.Convert.ToByte(value);
                            break;
                        case "System.SByte":
                            result.Args[i] = System.Convert.ToSByte(value);
                            break;
                        case "System.Int32":
                            result.Args[i] = System.Convert.ToInt32(value);
                            break;
                        case "System.Int64":
                            result.Args[i] = System.Convert.ToInt64(value);
                            break;
                        case "System.Single":
                            result.Args[i] = System.Convert.ToSingle(value);
                            break;
                        case "System.String":
                            result.Args[i] = System.Convert.ToString(value);
                            break;
                        case "System.Boolean":
                            result.Args[i] = System.Convert.ToBoolean(value);
                            break;
                        case "System.Object":
                            result.Args[i] = value;
                            break;

                        default:
                            break;
                    }
                }
            }

            if (global::Config.IsDebug == true)
                Debug.Log(string.Format("Parse:{0}", result.ToString()));

            return result;
        }

        /// <summary>
        /// Both peers must use the same key names, or Parse rejects the message.
        /// </summary>
        private const string _kDATA_FIELD = "JsonDatas";
        private const string _kMETHOD_FIELD = "TargetMethod";
        private const string _kSEPERATOR = "@";
        private const string _kAESKey = "<DES_KEY_PLACEHOLDER>";

        /// <summary>
        /// Writes e.g. 42 as "System.Int32@42"; a null value throws on GetType.
        /// </summary>
        private static string GetTypeValueFormat(object value)
        {
            return string.Format("{0}{1}{2}", value.GetType().ToString(), _kSEPERATOR, value);
        }

        // [형식]@[값] 으로 되는데 "@" Token으로 잘라서 각 앞, 뒤 값을 자료형에 반환함.
        private static bool TryGetTypeValue(object typeValue, out System.Type type, out object value)
        {
            string targetTypeValue = System.Convert.ToString(typeValue);
            if (string.IsNullOrEmpty(targetTypeValue) == true)
            {
                Debug.LogWarning("TypeValueFormat is not string. or null.");
                type = typeof(object);
                value = null;
                return false;
            }

            // Only the first separator splits, so a string value may itself contain "@":
            // "System.String@a@b" gives type System.String and value "a@b". Index 0 means an empty
            // type name and is rejected, while an empty value after the separator is allowed.
            int index = targetTypeValue.IndexOf(_kSEPERATOR);
            if (index == -1 || index == 0)
            {
                Debug.LogWarning("No mathced with seperator.");
                type = typeof(object);
                value = null;
                return false;
            }

            string tokenTypeInfo = targetTypeValue.Substring(0, index);
            string tokenValueInfo = targetTypeValue.Substring(index + 1, targetTypeValue.Length - index - 1);

            // A bare name like "System.Int32" resolves core library types.
            type = System.Type.GetType(tokenTypeInfo);
            value = tokenValueInfo;

            return true;
        }

        /// <summary>
        /// Joins Args with ", " and strips the trailing separator; e.g. 5 and 6 give "5, 6, ", then
        /// "5, 6".
        /// </summary>
        public override string ToString()
        {
            var argString = string.Empty;
            foreach (var arg in Args)
            {
                argString += string.Format("{0}, ", arg);
            }

            if (argString.Length > 3)
            {
                argString = argString.Remove(argString.Length - 2, 2);
            }

            return string.Format("[RPCMessage: MethodName={0}, Args={1}]", MethodName, argString);
        }

        private static byte[] ConvertToBytes(string str)
        {
            // Two bytes per char, so "AB" becomes 4 bytes in the machine's byte order.
            var result = new byte[str.Length * 2];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, result, 0, result.Length);
            return result;
        }

        private static string ConvertToString(byte[] bytes)
        {
            // Halves the byte count, so it expects the even-length output of ConvertToBytes.
            var result = new char[bytes.Length / 2];
            System.Buffer.BlockCopy(bytes, 0, result, 0, bytes.Length);
            return new string(result);
        }
    }
}
