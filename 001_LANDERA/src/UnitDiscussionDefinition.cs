/*
 * Holds one discussion post about a unit: author name and level, body, like count, and flags for
 * best, liked by me and own post. Parse fills it from a server post hashtable. The manager also
 * builds instances directly through the setters for local posts.
 */
using System.Collections;
using UnityEngine;

public class UnitDiscussionDefinition {
    string _createdTimestamp;
    string _id;
    int _level;
    string _name;
    string _txtBody;

    int _ddabongCnt;
    bool _isBest;
    bool _isRecommend;
    bool _isMine;

    public UnitDiscussionDefinition() {
    }

    public string CreatedTimestamp {
        get { return _createdTimestamp; }
        set { _createdTimestamp = value; }
    }

    public string ID {
        get { return _id; }
        set { _id = value; }
    }

    public int Level {
        get { return _level; }
        set { _level = value; }
    }

    public string Name {
        get { return _name; }
        set { _name = value; }
    }

    public string TxtBody {
        get { return _txtBody; }
        set { _txtBody = value; }
    }

    public int DDabongCnt {
        get { return _ddabongCnt; }
        set { _ddabongCnt = value; }
    }

    public bool IsBest {
        get { return _isBest; }
        set { _isBest = value; }
    }

    public bool IsRecommend {
        get { return _isRecommend; }
        set { _isRecommend = value; }
    }

    public bool IsMine {
        get { return _isMine; }
        set { _isMine = value; }
    }

    // JSON 파싱
    public static UnitDiscussionDefinition Parse(Hashtable h) {
        // A null hashtable returns null rather than an empty post.
        if (h == null) {
            return null;
        }

        UnitDiscussionDefinition def = new UnitDiscussionDefinition();
        foreach (string name in h.Keys) {
            switch (name) {
                case "content":
                    def._txtBody = h[name] as string;
                    break;

                case "i_liked":
                    // The server's "i_liked" flag is stored as IsRecommend.
                    def._isRecommend = (bool)h[name];
                    break;

                case "like_count":
                    // The like count arrives as a float and is truncated to an int.
                    def._ddabongCnt = (int)(float)h[name];
                    break;

                case "id":
                    def._id = h[name] as string;
                    break;

                case "author":
                    // The author object supplies both name and level. If it is missing, juHash is
                    // null and the next line throws.
                    Hashtable juHash = h[name] as Hashtable;
                    def._name = juHash["name"] as string;
                    def._level = (int)(float)juHash["level"];
                    break;

                case "created_timestamp":
                    // The timestamp is kept as text; the manager sends it back as the paging
                    // cursor.
                    def._createdTimestamp = h[name] as string;
                    break;
            }
        }
        // Set after the loop because "author" may come in any key order. The post counts as mine
        // when its author name equals the local nickname.
        def._isMine = PlayerInfo.Shared.NickName == def.Name;

        return def;
    }
}
