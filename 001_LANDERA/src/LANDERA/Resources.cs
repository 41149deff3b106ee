/*
 * Resolves a slash-separated resource path to a Unity object. It tries Unity's built-in
 * Resources.Load first and falls back to UBundleManager. Paths containing "Voice" are first
 * rewritten to carry the saved voice type, unless they already contain the VA, VB or VI job name.
 * Paths containing the Fbx, Cutscene, SPCollection or Fonts names, or "Voice", skip the built-in
 * loader. The first path segment then picks the fallback: an EJOB name loads a named file with a
 * per-job extension, an EBUNDLE_TYPE name loads straight from a bundle, and anything else is
 * logged and returns null.
 */
using System;
using System.IO;

namespace LANDERA
{ 
    public sealed class Resources
    {
        public Resources() { }
        public static UnityEngine.Object Load(string resourcePath)
        {
            int slashIndex = resourcePath.IndexOf('/');
            if ( resourcePath.Contains("Voice") 
                && !resourcePath.Contains(UBundleManager.EJOB.VA.ToString()) 
                && !resourcePath.Contains(UBundleManager.EJOB.VB.ToString())
                && !resourcePath.Contains(UBundleManager.EJOB.VI.ToString())                
                ) {
                // The suffix goes right before the first slash, so "Voice/x" becomes "Voice_T/x",
                // where T is the saved voice type.
                resourcePath = resourcePath.Insert(slashIndex, string.Format("_{0}", VoiceConfig.GetSavedVoiceType()));
            }

            UnityEngine.Object rObj = null;
            // These are substring checks, so a matching name anywhere in the path, not only in the
            // first segment, skips the built-in load.
            if (!resourcePath.Contains(UBundleManager.EJOB.Fbx.ToString()) && 
                 !resourcePath.Contains(UBundleManager.EBUNDLE_TYPE.Cutscene.ToString()) &&
                 !resourcePath.Contains(UBundleManager.EBUNDLE_TYPE.SPCollection.ToString()) &&
                 !resourcePath.Contains(UBundleManager.EBUNDLE_TYPE.Fonts.ToString()) && 
                 !resourcePath.Contains("Voice"))
            {
                rObj = UnityEngine.Resources.Load(resourcePath);
            }

            // Recomputed because the voice insertion above moves the first slash further along the
            // string.
            slashIndex = resourcePath.IndexOf('/');
            int lastslashIndex = resourcePath.LastIndexOf('/');

            // Reached when the built-in load was skipped or found nothing.
            if (rObj == null)
            {
                if (slashIndex < 0)
                {
                    UnityEngine.Debug.LogError(string.Format("Invalid path : {0}", resourcePath));
                }
                else
                {
                    string keyString = resourcePath.Substring(0, slashIndex);

                    // EJOB is tested before EBUNDLE_TYPE, so a name defined in both enums takes
                    // the job route.
                    if (Enum.IsDefined(typeof(UBundleManager.EJOB), keyString))
                    {
                        string nameString = resourcePath.Substring(slashIndex + 1);
                        UBundleManager.EJOB job = (UBundleManager.EJOB)Enum.Parse(typeof(UBundleManager.EJOB), keyString);
                        // SOUL_MOVIE, CMSData and any job not listed leave rObj null.
                        switch (job)
                        {
                            case UBundleManager.EJOB.Bundle:
                                rObj = UBundleManager.Inst.Load(job, nameString + ".txt");
                                break;
                            case UBundleManager.EJOB.BundleMap:
                                rObj = UBundleManager.Inst.Load(job, nameString + ".txt");
                                break;
                            case UBundleManager.EJOB.SOUL_MOVIE:
                                break;
                            case UBundleManager.EJOB.VI:
                                rObj = UBundleManager.Inst.Load(job, nameString + ".txt");
                                break;
                            case UBundleManager.EJOB.VB:
                                rObj = UBundleManager.Inst.Load(job, nameString + ".txt");
                                break;
                            case UBundleManager.EJOB.VA:
                                rObj = UBundleManager.Inst.Load(job, nameString + ".txt");
                                break;
                            case UBundleManager.EJOB.CMSData:
                                break;
                            case UBundleManager.EJOB.Portrait:
                                rObj = UBundleManager.Inst.Load(job, nameString + ".png");
                                break;
                            case UBundleManager.EJOB.Fbx:
                                // Tries ".fbx", then ".prefab", then ".FBX", and keeps the first
                                // non-null result.
                                rObj = UBundleManager.Inst.Load(job, nameString + ".fbx");
                                if (rObj == null)
                                {
                                    rObj = UBundleManager.Inst.Load(job, nameString + ".prefab");
                                    if (rObj == null)
                                        rObj = UBundleManager.Inst.Load(job, nameString + ".FBX");
                                }
                                break;
                        }
                    }
                    else if (Enum.IsDefined(typeof(UBundleManager.EBUNDLE_TYPE), keyString))
                    {
                        string fileString = resourcePath.Substring(lastslashIndex + 1);
                        string targetString = resourcePath;
                        // With nested folders the middle segments are flattened. For example,
                        // "SKIN/a/b/c" gives targetString "SKIN/a_b_c" and fileString "c". A
                        // single-slash path is kept unchanged.
                        if (slashIndex != lastslashIndex)
                        {
                            targetString = targetString.Substring(slashIndex + 1);
                            targetString = keyString + '/' + targetString.Replace('/', '_');
                        }

                        UBundleManager.EBUNDLE_TYPE bundleType = (UBundleManager.EBUNDLE_TYPE)Enum.Parse(typeof(UBundleManager.EBUNDLE_TYPE), keyString);
                        switch (bundleType)
                        {
                            case UBundleManager.EBUNDLE_TYPE.SPCollection:
                            case UBundleManager.EBUNDLE_TYPE.Fonts:
                            case UBundleManager.EBUNDLE_TYPE.SKIN:
                                // These three types load from a file under the temporary cache
                                // folder; the other bundle types load by type.
                                string path = Path.Combine(UDownload.TemporaryCachePath, targetString);
                                rObj = UBundleManager.Inst.DirectLoad(path, fileString);
                                break;
                            default:
                                rObj = UBundleManager.Inst.DirectLoad(bundleType, fileString);
                                break;
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogError(string.Format("Invalid keyword : {0}\n{1}", keyString, resourcePath));
                    }
                }
            }

            return rObj;
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException when the object is not a T; a null result
        /// is returned as null.
        /// </summary>
        public static T Load<T>(string path) where T : UnityEngine.Object
        {
            UnityEngine.Object rObj = Load(path);
            return (T)rObj;
        }
    }
}
