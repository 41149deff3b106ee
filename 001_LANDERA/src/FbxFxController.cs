/*
 * Drives the fade of imported FBX effect meshes from animated controller transforms.
 * BuildAlphaMapping pairs each controller child with the renderers it governs, first by a "_con"
 * naming rule and then by an optional JSON table, and stores the result in alphaMappings. Awake,
 * and Update outside play mode, resolve each renderer to its mesh. Every Update then turns each
 * controller's local X scale into an alpha and writes it into the mesh vertex colours.
 * BuildMaterials swaps in shared materials, which OnDestroy destroys.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// FBX エフェクト再生コントローラー.
/// アタッチした GameObject の Transform 値を使用し
/// 対応するインポートしたFBX内のTransformとモーフィングを行う.
/// </summary>
public class FbxFxController : MonoBehaviour
{
    /// <summary>
    /// Filled by BuildAlphaMapping and serialized, so mappings built in the editor survive into
    /// play, where Awake refreshes their meshes.
    /// </summary>
    [SerializeField]
    public AlphaMapping[] alphaMappings;
	public Color baseColor = Color.white;
	/// <summary>
	/// Holds at most two materials, under the keys "ADD" and "NORMAL". BuildMaterials creates them
	/// and shares them with every renderer it touches, and OnDestroy destroys them.
	/// </summary>
	Dictionary<string, Material> materialTable = new Dictionary<string, Material>();

	/// <summary>
	/// Supplies RGB for every mapping; UpdateAlpha replaces only its alpha.
	/// </summary>
	public Color BaseColor { get { return baseColor; } set { baseColor = value; } }

	/// <summary>
	/// FBXデータから自動でRendererとMeshを検索しAlphaMapping配列を構築する.
	/// </summary>
    public void BuildAlphaMapping(string asset_name)
    {
        // Collects mappings from both passes; the result replaces alphaMappings wholesale, so
        // earlier mappings are discarded.
        List<AlphaMapping> list = new List<AlphaMapping>();
        for (int i = 0, imax = transform.childCount; i < imax; i++)
        {
            var trans = transform.GetChild(i);
            if (trans == null) continue;

            // Only direct children can be controllers. A name such as "fx_ring_con" splits into
            // three segments: the last must be exactly "con", and the segments before it, rejoined
            // with '_', name the target.
            string[] path = trans.name.Split('_');
            if (path.Length < 2) continue;
            if (path[path.Length - 1] != "con") continue;
            string targetPath = path.JoinString(0, path.Length - 1, "_");
            Debug.Log("target.name:" + targetPath);
            // Searches the whole hierarchy, including this object itself, so a target may sit at
            // any depth, and each transform whose name matches adds its own mapping.
            Transform[] targetTransArray = gameObject.GetComponentsInChildren<Transform>();
            foreach (Transform targetTrans in targetTransArray)
            {
                if (targetTrans.name == targetPath)
                {
                    Renderer rend = targetTrans.GetComponentInChildren<Renderer>();
                    if (rend == null) break;
                    Debug.Log("target:" + targetTrans.name + " == " + targetPath + ", found renderer:" + rend);
                    AlphaMapping map = new AlphaMapping { controller = trans, targetRenderer = rend };
                    // Skinned renderers keep their mesh on the renderer, others on a MeshFilter,
                    // so both branches read the component on the renderer's own GameObject.
                    if (rend is SkinnedMeshRenderer)
                    {
                        map.mesh = rend.GetComponent<SkinnedMeshRenderer>().sharedMesh;
                    }
                    else
                    {
                        map.mesh = rend.GetComponent<MeshFilter>().mesh;
                    }
                    list.Add(map);
                }
            }
        }
        // The second pass reads Resources/JSON/import_fxalpha_table. The entry for asset_name
        // holds "controls", mapping a controller name to a list of target names, so one controller
        // can fade several renderers. Any exception here, such as a missing asset or key, is
        // swallowed and leaves only the first-pass mappings.
        try
        {
	        TextAsset asset = Resources.Load("JSON/import_fxalpha_table") as TextAsset;
            var json = Procurios.Public.JSON.JsonDecode(asset.ToString()) as Hashtable;
            if (json.ContainsKey(asset_name))
            {
                var asset_hash = json[asset_name] as Hashtable;
                var cnt_hash = asset_hash["controls"] as Hashtable;
                foreach (string cnt_name in cnt_hash.Keys)
                {
                    var cnt_go = this.transform.GetChild(cnt_name);
                    var target_list = cnt_hash[cnt_name] as ArrayList;
                    if (cnt_go == null || target_list == null)
                    {
                        continue;
                    }
                    List<Renderer> rend_list = new List<Renderer>();
                    foreach (string target_name in target_list)
                    {
                        var target_go = this.transform.GetChild(target_name);
                        if (target_go == null)
                        {
                            continue;
                        }
                        // A renderer on the target itself wins; otherwise the first one found
                        // beneath it is used, and a target with neither is skipped.
                        var rend = target_go.GetComponent<Renderer>();
                        if (rend == null)
                        {
                            rend = target_go.GetComponentInChildren<Renderer>();
                        }
                        if (rend == null)
                        {
                            continue;
                        }
                        rend_list.Add(rend);
                    }
                    // A controller whose targets all fail to resolve adds no mapping.
                    if (rend_list.Count > 0)
                    {
                        AlphaMapping map = new AlphaMapping { controller = cnt_go.transform, targetRenderers = rend_list.ToArray() };
                        List<Mesh> mesh_list = new List<Mesh>();
                        foreach (Renderer rend in rend_list)
                        {
                            if (rend is SkinnedMeshRenderer)
                            {
                                mesh_list.Add(rend.GetComponent<SkinnedMeshRenderer>().sharedMesh);
                            }
                            else
                            {
                                mesh_list.Add(rend.GetComponent<MeshFilter>().mesh);
                            }
                        }
                        map.meshes = mesh_list.ToArray();
                        list.Add(map);

                        Debug.Log("ImportFxAlphaTable used:"+cnt_go.name+" / "+rend_list.Count);
                    }
                }
            }
        }
        catch { }
		alphaMappings = list.ToArray ();
        Debug.Log(alphaMappings.Length + " AlphaMappings");
	}

	/// <summary>
	/// 子供RendererからマテリアルとMesh情報構築する.
	/// </summary>
	protected void BuildMaterials()
	{
		int debug_add_count = 0;

		// Includes renderers on this object itself.
		Renderer[] rends = gameObject.GetComponentsInChildren<Renderer>();
		foreach(var renderer in rends)
		{
			// Each transform returned by GetChildren1Depth reassigns the material, so when there
			// are several, the last name decides between the two materials. A renderer for which
			// it returns none keeps its material.
			var childs = renderer.transform.GetChildren1Depth();
			foreach(var child in childs)
			{
				if(child.name.Contains("ADD"))
				{
					// The first renderer that needs this material supplies its texture; later
					// renderers reuse it, so all of them share that one texture.
					if(!materialTable.ContainsKey("ADD"))
					{
						Material mat = new Material(Shader.Find ("Photoshop/Screen"));
						mat.mainTexture = renderer.sharedMaterial.mainTexture;
						materialTable.Add("ADD", mat);
					}
					renderer.material = materialTable["ADD"];
					debug_add_count++;
                } else 
				{
					if (!materialTable.ContainsKey("NORMAL"))
					{
                        Material normal_mat;
                        // The renderer that creates the shared "NORMAL" material also fixes its
                        // shader for everyone: a skinned one gives the unlit colour shader, any
                        // other the alpha-blended particle shader.
                        if (renderer is SkinnedMeshRenderer)
                        {
                            normal_mat = new Material(Shader.Find("LoadComplete/UnLitColor"));
                        }
                        else
                        {
						    normal_mat = new Material (Shader.Find ("Mobile/Particles/Alpha Blended"));
                        }
						normal_mat.mainTexture = renderer.sharedMaterial.mainTexture;
						materialTable.Add("NORMAL", normal_mat);
					}
					renderer.material = materialTable["NORMAL"];
				}
			}
		}
	}

	/// <summary>
	/// コントローラーのLocalScale値に対応したAlpha値を更新する.
	/// </summary>
	protected void UpdateAlpha()
	{
		foreach(var alpha in alphaMappings)
		{
			var color = BaseColor;
			// The controller's local X scale becomes the alpha. With X at 0.6 the colour gets
			// alpha 0.6, and anything under 0.01, such as 0.004, is forced to 0.
			color.a = alpha.controller.localScale.x;
			if (color.a < 0.01f)
			{
				color.a = 0;
			}

			// A mapping from the naming pass carries mesh and one from the JSON pass carries
			// meshes; each is applied when set.
			if(alpha.mesh!=null)
			{
				SetColor (alpha.mesh, color);
			}

			if (alpha.meshes != null)
			{
				foreach(var mesh in alpha.meshes)
				{
					SetColor(mesh, color);
				}
            }
		}
	}

	/// <summary>
	/// マテリアルカラー設定.
	/// </summary>
	/// <param name="r">出力対象.</param>
	/// <param name="c">カラー.</param>
	public void SetMaterialColor(Renderer r, Color c)
	{
        // tk2d sprites take the colour through their own property. Other renderers go through
        // BattleUnit.SetBattleUnitColor on the renderer's material, with c passed for both colour
        // arguments.
        var sprite = r.GetComponent<tk2dSprite>();
        if (sprite != null)
        {
            sprite.color = c;
        }
        else
        {
		    BattleUnit.SetBattleUnitColor(r.material, c, c);
        }
	}

	/// <summary>
	/// Mesh頂点カラー設定.
	/// </summary>
	/// <param name="mesh">Mesh対象.</param>
	/// <param name="c">カラー.</param>
	public void SetColor(Mesh mesh, Color c)
	{
		// Every vertex gets the same colour, and the array length must match the vertex count.
		// Converting to Color32 clamps each channel to 0..1 before scaling, so an alpha of 1.5
		// from a large scale still ends as 255.
		var vertices = mesh.vertices.Length;
		Color32[] colors = new Color32[vertices];
		for (var i = 0; i < vertices; i++)
		{
			colors [i] = c;
		}
		mesh.colors32 = colors;
	}

	/// <summary>
	/// Mesh情報を取得しバウンズを補正する.
	/// </summary>
	void Awake()
    {
        // Turns the effect root 180 degrees about Y at start, overriding any rotation set in the
        // scene.
        transform.localRotation = Quaternion.Euler(0, 180, 0);

	    if (alphaMappings != null)
        {
            foreach (var alphaMapping in alphaMappings)
            {
                if (alphaMapping.targetRenderer != null)
                {
                    Renderer renderer = alphaMapping.targetRenderer;
                    if (renderer is SkinnedMeshRenderer)
                    {
                        // Re-reads meshes from the renderers so each mapping points at the
                        // renderer's current mesh before the first UpdateAlpha.
                        alphaMapping.mesh = renderer.GetComponent<SkinnedMeshRenderer>().sharedMesh;
						Bounds bounds = (renderer as SkinnedMeshRenderer).localBounds;
						// Skinned bounds whose Z centre or Z extent reaches 1000 are flattened to
						// 0 on that axis, while X and Y are kept. For example, a centre of (1, 2,
						// 1500) becomes (1, 2, 0).
						if(bounds.center.z >= 1000.0f) bounds.center = new Vector3(bounds.center.x, bounds.center.y, 0);
						if(bounds.extents.z >= 1000.0f) bounds.extents = new Vector3(bounds.extents.x, bounds.extents.y, 0);
						(renderer as SkinnedMeshRenderer).localBounds = bounds;
					}
					else
					{
                        alphaMapping.mesh = renderer.GetComponent<MeshFilter>().mesh;
					}
                }
                // Applies the same resolution to the JSON-built list, rebuilding meshes in
                // renderer order so each mesh keeps its renderer's index.
                if (alphaMapping.targetRenderers != null)
                {
                    List<Mesh> mesh_list = new List<Mesh>();
                    int count = 0;
                    foreach (Renderer rend in alphaMapping.targetRenderers)
                    {
                        if (rend is SkinnedMeshRenderer)
                        {
                            mesh_list.Add(rend.GetComponent<SkinnedMeshRenderer>().sharedMesh);
						    Bounds bounds = (rend as SkinnedMeshRenderer).localBounds;
						    if(bounds.center.z >= 1000.0f) bounds.center = new Vector3(bounds.center.x, bounds.center.y, 0);
						    if(bounds.extents.z >= 1000.0f) bounds.extents = new Vector3(bounds.extents.x, bounds.extents.y, 0);
						    (rend as SkinnedMeshRenderer).localBounds = bounds;

						}
						else
						{
                            mesh_list.Add(rend.GetComponent<MeshFilter>().mesh);
						}
                        count++;
                    }
                    alphaMapping.meshes = mesh_list.ToArray();
                }
            }
        }
	}

	/// <summary>
	/// 開始処理.
	/// </summary>
	void Start()
	{
	}

	void OnDestroy()
	{
		// Only the materials this component created are destroyed; DestroyImmediate also works
		// when the object is removed outside play mode.
		foreach (var material in materialTable.Values) {
			DestroyImmediate(material);		
		}
		materialTable.Clear();
	}

	/// <summary>
	/// 更新処理.
	/// </summary>
    [ExecuteInEditMode]
	void Update()
	{
        // Outside play mode, meshes are re-resolved every frame so the editor preview follows the
        // renderers' current meshes; bounds are left untouched here.
        if(!Application.isPlaying)
        {
            foreach (var alphaMapping in alphaMappings)
            {
                if (alphaMapping.targetRenderer != null)
                {
                    Renderer renderer = alphaMapping.targetRenderer;
                    if (renderer is SkinnedMeshRenderer)
                    {
                        alphaMapping.mesh = renderer.GetComponent<SkinnedMeshRenderer>().sharedMesh;
                    }
                    else
                    {
                        alphaMapping.mesh = renderer.GetComponent<MeshFilter>().mesh;
                    }
                }
                if (alphaMapping.targetRenderers != null)
                {
                    List<Mesh> mesh_list = new List<Mesh>();
                    int count = 0;
                    foreach (Renderer rend in alphaMapping.targetRenderers)
                    {
                        if (rend is SkinnedMeshRenderer)
                        {
                            mesh_list.Add(rend.GetComponent<SkinnedMeshRenderer>().sharedMesh);
                        }
                        else
                        {
                            mesh_list.Add(rend.GetComponent<MeshFilter>().mesh);
                        }
                        count++;
                    }
                    alphaMapping.meshes = mesh_list.ToArray();
                }
            }
        }
		// Runs every frame in both modes, so vertex colours track animated controller scales.
		UpdateAlpha();
	}
}

/// <summary>
/// Serializable so Unity stores arrays of it on the component.
/// </summary>
[System.Serializable]
public class AlphaMapping
{
	/// <summary>
	/// The transform whose local X scale sets the alpha.
	/// </summary>
	public Transform controller;
	public Renderer targetRenderer;
	public Mesh mesh;

	/// <summary>
	/// Filled from the JSON table; meshes is rebuilt from it in the same order.
	/// </summary>
	public Renderer []targetRenderers;
	public Mesh []meshes;
}
