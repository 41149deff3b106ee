/*
 * Stores portrait part offsets as one LocalDatabase record under a fixed key. ParseRemote turns
 * each server entry into a Portrait, a map from part name to Vector3, and GetValue looks a
 * portrait up by key, logging an error when it is missing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ポートレート情報
/// </summary>
public class PortraitDatas : IKeyDefinitionData
{
	private const string kPORTRAIT_DATA = "portrait.parts.data";
	[JCS.Type(typeof(string), typeof(Portrait))]
	public Dictionary<string, Portrait> Dic = new Dictionary<string, Portrait>();

	public string GetDefinitionKeyName()
	{
		return kPORTRAIT_DATA;
	}

	public void DisposeDefinition()
	{
	}

	public void UpdateOutsideLink()
	{
	}

	public static Portrait GetValue(string key)
	{
		Portrait ret;
		// A missing key logs an error and returns null instead of throwing.
		if( ! LocalDatabase.Shared.GetDefinition<PortraitDatas>(kPORTRAIT_DATA).Dic.TryGetValue(key, out ret) ) {
			Debug.LogError(string.Format("'{0}' was not found!", key));
			return null;
		}
		return ret;
	}

	public static PortraitDatas ParseRemote(Hashtable h)
	{
		PortraitDatas data = new PortraitDatas();

		foreach ( string key in h.Keys ) {
			Portrait p = Portrait.Parse(h[key]);
		    // Entries that are not Hashtables parse to null and are left out.
		    if (p != null) {
			    // Dictionary.Add throws on a duplicate key, but Hashtable keys are unique, so this
			    // cannot happen here.
			    data.Dic.Add( key , p );
		    }
		}

		return data;		
	}

	public class Portrait
	{
        public static Portrait kDummyData;
		[JCS.Type(typeof(string), typeof(Vector3))]
		public Dictionary<string,Vector3> Parts = new Dictionary<string, Vector3>();

        static Portrait()
        {
            kDummyData = new Portrait();
            // A fixed placeholder with one part, "dummy", at (0, -50, 0).
            kDummyData.Parts.Add("dummy", new Vector3(0f, -50f, 0f));
        }

		public static Portrait Parse(object o)
		{
			if ( o == null ) return null;
			Hashtable table = o as Hashtable;
			if ( table == null ) return null;

			Portrait p = new Portrait();
			foreach( string key in table.Keys ) {
			    // Parts that are not Hashtables are skipped.
			    Hashtable part = table[key] as Hashtable;
				if( part == null ) {
					continue;
				}
			    // A missing axis stays 0, e.g. {"x": 1.5, "y": 2} becomes (1.5, 2, 0).
			    Vector3 val = Vector3.zero;
			    foreach ( string mn in part.Keys ) {
			        switch (mn) {
			            case "x":
			                // Each axis must be a boxed float; other numeric types fail the cast.
			                val.x = (float) part[mn];
			                break;
			            case "y":
			                val.y = (float)part[mn];
			                break;
			            case "z":
			                val.z = (float)part[mn];
			                break;
			        }
			    }

				p.Parts.Add( key , val );
			}
			return p;
		}
	}
}
