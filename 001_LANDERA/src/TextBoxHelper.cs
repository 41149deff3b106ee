/*
 * Configures how a tk2dTextMesh is drawn: a component keeps font-size, edge, outline and shadow
 * parameters, copies them to and from a serializable style record held on a separate component,
 * and builds a material for the chosen effect with shader properties taken from those parameters.
 * Font size is applied as a mesh scale, desired size over base size. In play mode, materials are
 * cached in a static dictionary keyed by the style name, or by the parameter values, plus the
 * texture name. In edit mode a new material is built on every update. Most property setters push
 * the new value straight to the material, while ApplyStyle copies a whole style and then refreshes
 * once. A static utility class alongside it swaps sprite collections and animation libraries,
 * flips, fades or hides child sprites and text, and packs textures into a sprite collection at
 * runtime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// With ExecuteInEditMode, OnEnable also runs in the editor, so applying a style and creating
/// materials happen outside play mode too.
/// </summary>
[RequireComponent(typeof(tk2dTextMesh))]
[ExecuteInEditMode]
public class tk2dTextBoxHelper : MonoBehaviour {
	private const string _kSMOOTH  = "Text Box/Smooth";
	private const string _kOUTLINE = "Text Box/Smooth Outline";
	private const string _kSHADOW  = "Text Box/Smooth Shadow by JM";
		
	
	/// <summary>
	/// This field is not serialized, so it returns to false when the object is reloaded; only
	/// setting it to true through the property causes an apply.
	/// </summary>
	private bool			isAutoApplyStyle;
	[SerializeField]
	private tk2dTextBoxStyleData styleData = null;
	[SerializeField]
	private float 			shadowOffsetU;
	[SerializeField]
	private TextBoxEffectType 	effectType;
	/// <summary>
	/// Holds the last material assigned by UpdateShaderValues; in play mode it can be the same
	/// object that other boxes use through the cache.
	/// </summary>
	private Material 		effectMaterial;
	
	
	public bool IsAutoApplyStyle
	{
		get {
			return isAutoApplyStyle;
		}
		set {
			isAutoApplyStyle = value;
			if (isAutoApplyStyle) {
				ApplyStyle();
			}
		}
	}
	
	public tk2dTextBoxStyleData StyleData 
	{
		get {
			return styleData;
		}
		// Assigning null clears the reference; ApplyStyle then only refreshes the renderer from
		// the values already held in the fields.
		set {
			if (styleData != value) {
				styleData = value;
				ApplyStyle();
			}
		}
	}
	
	/// <summary>
	/// Writes the backing fields directly rather than the properties, so the material is not
	/// rebuilt once per field; a single UpdateValues call at the end scales the mesh and builds the
	/// material. Colors, gradient and spacing are skipped when no text mesh is found.
	/// </summary>
	public void ApplyStyle()
	{
		if (styleData == null) {
			UpdateValues();
			return;
		}
		baseFontSize = styleData.style.baseFontSize;
		desireFontSize = styleData.style.desireFontSize;
				
		edgeOut = styleData.style.edgeOut;
		edgeIn = styleData.style.edgeIn;

		outlineColor = styleData.style.outlineColor;
		outlineOut = styleData.style.outlineOut;
		outlineIn = styleData.style.outlineIn;	
		
		shadowColor = styleData.style.shadowColor;
		shadowOut = styleData.style.shadowOut;
		shadowIn = styleData.style.shadowIn;
		shadowOffsetU = styleData.style.shadowOffsetU;
		shadowOffsetV = styleData.style.shadowOffsetV;
		effectType = styleData.style.effectType;
		
		if (Tk2dText != null) {
			Tk2dText.useGradient = styleData.style.useGradient;
			Tk2dText.color = styleData.style.color;
			Tk2dText.color2 = styleData.style.color2;
			
			if (Tk2dText.Spacing != styleData.style.spacing) {
				Tk2dText.Spacing = styleData.style.spacing;
			}
		}
		
		UpdateValues();
	}


    /// <summary>
    /// Does nothing when there is no style; otherwise it re-applies the style each time the
    /// component is enabled, in the editor as well as in play.
    /// </summary>
    public void OnEnable() {
        ForceUpdate();
    }


	/// <summary>
	/// Copies the helper's current values back into the style asset, so every box that uses that
	/// style picks them up on its next ApplyStyle.
	/// </summary>
	public void CommitStyle()
	{
		if (styleData == null) return;
		CommitHelperToStyle(this, styleData);
	}
	
	/// <summary>
	/// Reverse of ApplyStyle, reading through the properties. Both arguments and style_data.style
	/// must be non-null. Gradient, colors and spacing are copied only when the text mesh is found;
	/// otherwise the style keeps its previous values.
	/// </summary>
	public static void CommitHelperToStyle(tk2dTextBoxHelper helper, tk2dTextBoxStyleData style_data)
	{
		style_data.style.baseFontSize = helper.BaseFontSize;
		style_data.style.desireFontSize = helper.DesireFontSize;
		
		style_data.style.edgeOut = helper.EdgeOut;
		style_data.style.edgeIn = helper.EdgeIn;


		style_data.style.outlineColor = helper.OutlineColor;
		style_data.style.outlineOut = helper.OutlineOut;
		style_data.style.outlineIn = helper.OutlineIn;	


		style_data.style.shadowColor = helper.ShadowColor;
		style_data.style.shadowOut = helper.ShadowOut;
		style_data.style.shadowIn = helper.ShadowIn;
		style_data.style.shadowOffsetU = helper.ShadowOffsetU;
		style_data.style.shadowOffsetV = helper.ShadowOffsetV;
		style_data.style.effectType = helper.EffectType;

		if (helper.Tk2dText != null) {
			style_data.style.useGradient = helper.Tk2dText.useGradient;
			style_data.style.color = helper.Tk2dText.color;
			style_data.style.color2 = helper.Tk2dText.color2;
			style_data.style.spacing = helper.Tk2dText.Spacing;
		}
	}
	
	public float BaseFontSize {
		get {
			return baseFontSize;
		}
		set {
			baseFontSize = value;
			UpdateFontSize();
		}
	}
	
	public float DesireFontSize {
		get {
			return desireFontSize;
		}
		set {
			desireFontSize = value;
			UpdateFontSize();
		}
	}
	
	/// <summary>
	/// Scales x and y by desired over base size. For example, base 20 and desired 30 give a scale
	/// of 1.5 while z stays 1. A base of 0 gives an infinite or NaN scale rather than an exception,
	/// because this is float division.
	/// </summary>
	protected void UpdateFontSize()
	{
		if (Tk2dText == null) return;
		
		float textScale = DesireFontSize / BaseFontSize;
		
		Tk2dText.scale = new Vector3(textScale, textScale, 1f);

	}
	
	
	
	/// <summary>
	/// Each setter stores the value and rebuilds the material. For SMOOTH and both shadow types,
	/// UpdateShaderValues then overwrites edgeIn and edgeOut with fixed values, so assigned edge
	/// values last only for OUTLINE.
	/// </summary>
	public float EdgeOut { get{ return edgeOut; } set{ edgeOut = value; UpdateShaderValues(); } }
	public float EdgeIn{ get{ return edgeIn; } set{ edgeIn = value; UpdateShaderValues(); } }
	public Color OutlineColor{ get {return outlineColor; } set { outlineColor = value; UpdateShaderValues(); } }
	public float OutlineOut { get { return outlineOut; } set { outlineOut = value; UpdateShaderValues(); } }
	public float OutlineIn { get { return outlineIn; } set { outlineIn = value; UpdateShaderValues(); } }
	public Color ShadowColor { get {return shadowColor; } set {shadowColor = value; UpdateShaderValues(); } }
	public float ShadowOut { get { return shadowOut; } set { shadowOut = value; UpdateShaderValues(); } }
	public float ShadowIn{ get{ return shadowIn; } set{ shadowIn = value; UpdateShaderValues(); } }
	public float ShadowOffsetU { get { return shadowOffsetU; } set { shadowOffsetU = value; UpdateShaderValues();} }
	public float ShadowOffsetV { get { return shadowOffsetV; } set { shadowOffsetV = value; UpdateShaderValues();} }
	/// <summary>
	/// Unity's Renderer.material returns an instance owned by this renderer, so _Alpha goes to that
	/// copy and not to a material held in the shared cache.
	/// </summary>
	public float Alpha { get { return fontAlpha; } set { fontAlpha = value; Tk2dText.renderer.material.SetFloat( "_Alpha" , fontAlpha ); } }
	/// <summary>
	/// Goes through UpdateEffect, which rebuilds the material only once the font, renderer and
	/// texture are all present.
	/// </summary>
	public TextBoxEffectType EffectType { get { return effectType; } set { effectType = value; UpdateEffect(); } }
	public Material EffectMaterial { protected set { effectMaterial = value; } get { return effectMaterial;}}
	// ============================
	//   TK2DTextHelper
	// ============================
	
	// ====================
	// SharedMaterialList
	// ====================
	public static Dictionary<string, Material> sharedMaterialList = new Dictionary<string, Material>();	
	public static Dictionary<string, Shader> cachedShaders = new Dictionary<string, Shader>();

	[SerializeField]
	private float 			baseFontSize 	= 20;
	[SerializeField]
	private float 			desireFontSize 	= 20;
	[SerializeField]
	private float 			edgeOut = 0.45f;
	[SerializeField]
	private float 			edgeIn = 0.55f;
	[SerializeField]
	private Color 			outlineColor 	= Color.black;
	[SerializeField]
	private float 			outlineOut 		= 0.25f;
	[SerializeField]
	private float 			outlineIn 		= 0.35f;
	[SerializeField]
	private Color 			shadowColor 	= Color.black;
	[SerializeField]
	private float 			shadowOut 		= 0.3f;
	[SerializeField]
	private float 			shadowIn 		= 0.5f;
	[SerializeField]
	private float 			shadowOffsetV 	= 0.001f;
	[SerializeField]
	private float 			fontAlpha 		= 1.0f;
	
	/// <summary>
	/// Filled lazily by the Tk2dText getter.
	/// </summary>
	protected tk2dTextMesh tk2dText = null;	
	
	/// <summary>
	/// Only empties the dictionary. Boxes that already use a cached material keep it, and the next
	/// play-mode update builds and caches a fresh one.
	/// </summary>
	public static void Clear() {
		sharedMaterialList.Clear();
	}
	
	/// <summary>
	/// Any missing link in the font, renderer or texture chain returns early without touching the
	/// material.
	/// </summary>
	public void UpdateEffect() {
		if (Tk2dText == null) return;
		
		if (Tk2dText.font == null) return;
		if (Tk2dText.font.materialInst == null) return;
		if (Tk2dText.renderer == null) return;
		if (Tk2dText.renderer.sharedMaterial == null) return;
		if (Tk2dText.renderer.sharedMaterial.mainTexture == null) return;		// AssetDatabaseRefreshNeeded() 에러 처리.
				
		UpdateShaderValues();
	}
	
	/// <summary>
	/// Play mode reuses cached materials; edit mode builds a new one each call. When the font has
	/// no material instance, the font is first replaced by its inst. Without a style, the key joins
	/// the parameter values with the texture name; for SMOOTH, the forced edges give "0.530.47"
	/// followed by the texture name.
	/// </summary>
	private void UpdateShaderValues() {
		
		if (Tk2dText == null) return;
		
		Material mat = null;
		if (Application.isPlaying) {
			if (Tk2dText.font.materialInst == null) {
				Tk2dText.font = Tk2dText.font.inst;
			}
			Texture tex = Tk2dText.font.materialInst.mainTexture;
		
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(); 
		    switch (EffectType) {	
				case TextBoxEffectType.SMOOTH:
					edgeIn = 0.53f;
					edgeOut = 0.47f;

					string __nm = (StyleData==null)? 
							stringBuilder.Append(EdgeIn).Append(EdgeOut).Append(tex.name).ToString() 
							: StyleData.name + tex.name;

			    	// In play mode materials are shared through a static cache. With a style the
			    	// key is the style asset's name with the font texture name, so every box using
			    	// that style and font shares one
			    	// material and later edits on one box do not reach a material already cached
			    	// under that name.
			    	if(!sharedMaterialList.TryGetValue(__nm, out mat)) {
						mat = new Material( Shader.Find(_kSMOOTH) );
							
						mat.SetFloat	("_EdgeMax", 	EdgeIn);
						mat.SetFloat	("_EdgeMin", 	EdgeOut);
						mat.SetFloat	("_Alpha", 		Alpha);
						
						sharedMaterialList.Add(__nm, mat);
						mat = sharedMaterialList[__nm];							
					}
					break;

				// Unlike the other cases, OUTLINE keeps the edge values as assigned and sets no
				// _Alpha on its material.
				case TextBoxEffectType.OUTLINE: 
					string __nm_o = (StyleData==null)? 
							stringBuilder.Append(EdgeIn).Append(EdgeOut).Append(OutlineColor).Append(OutlineOut).Append(OutlineIn).Append(tex.name).ToString() 
							: StyleData.name + tex.name;
			    	if(!sharedMaterialList.TryGetValue(__nm_o, out mat)) {						
						mat = new Material( Shader.Find(_kOUTLINE) );
							
						mat.SetFloat	("_EdgeMin", 	EdgeOut);
						mat.SetFloat	("_EdgeMax",	EdgeIn);
						
						mat.SetColor	("_OutlineColor",	OutlineColor);
						mat.SetFloat	("_OutlineMin",	 	OutlineOut);
						mat.SetFloat	("_OutlineMax", 	OutlineIn);
					
						sharedMaterialList.Add(__nm_o, mat);
						mat = sharedMaterialList[__nm_o];							
					}
					
					break;

				// Both shadow types share one shader and the fixed edges 0.53 and 0.44; their key
				// also holds the color, range and both offsets.
				case TextBoxEffectType.SHADOW:
				case TextBoxEffectType.SHADOW_by_JM: 
					edgeIn = 0.53f;
					edgeOut = 0.44f;
					
					string __nm_s = (StyleData==null)? 
							stringBuilder.Append(EdgeIn).Append(EdgeOut)
							.Append(shadowColor).Append(ShadowOut).Append(ShadowIn).Append(ShadowOffsetU).Append(ShadowOffsetV)
							.Append(tex.name).ToString() 
							: StyleData.name + tex.name;
			    	if(!sharedMaterialList.TryGetValue(__nm_s, out mat)) {
						mat = new Material( Shader.Find(_kSHADOW) );
							
						mat.SetFloat	("_EdgeMin", 		EdgeOut);
						mat.SetFloat	("_EdgeMax", 		EdgeIn);
						
						mat.SetColor	("_ShadowColor",	shadowColor);
						mat.SetFloat	("_ShadowMin", 		ShadowOut);
						mat.SetFloat	("_ShadowMax", 		ShadowIn);
						mat.SetFloat	("_ShadowOffsetU", 	ShadowOffsetU);
						mat.SetFloat	("_ShadowOffsetV", 	ShadowOffsetV);
						mat.SetFloat	("_Alpha", 			Alpha);
						
						sharedMaterialList.Add(__nm_s, mat);
						mat = sharedMaterialList[__nm_s];							
					}
					
					break;						
	
			}
			
			// The material is still null when EffectType matches none of the cases; the renderer
			// is then left unchanged.
			if (mat == null) return;
			
			// The font texture is set after the cache lookup. The cache key includes the texture
			// name, so a cached material is only shared by boxes using the same texture.
			mat.mainTexture = tex;
			Tk2dText.renderer.sharedMaterial = mat;
			effectMaterial = mat;
			
		} else {		
			// Nothing is cached here, so every property change in the editor creates another
			// material for this renderer.
			if (Tk2dText.font.materialInst == null) {
				Tk2dText.font = Tk2dText.font.inst;
			}
			Texture tex = Tk2dText.font.materialInst.mainTexture;
			string shaderName = string.Empty;
			        
		    switch (EffectType) {	
			case TextBoxEffectType.SMOOTH:
	
				edgeIn = 0.53f;
				edgeOut = 0.47f;
	
				shaderName = _kSMOOTH;

					mat = new Material( Shader.Find(shaderName) );
						
					mat.SetFloat	("_EdgeMax", 	EdgeIn);
					mat.SetFloat	("_EdgeMin", 	EdgeOut);
					mat.SetFloat	("_Alpha", 		Alpha);
				break;

			case TextBoxEffectType.OUTLINE: 
			
				shaderName = _kOUTLINE;
				
					mat = new Material( Shader.Find(shaderName) );
						
					mat.SetFloat	("_EdgeMin", 		EdgeOut);
					mat.SetFloat	("_EdgeMax",		EdgeIn);
					
					mat.SetColor	("_OutlineColor",	OutlineColor);
					mat.SetFloat	("_OutlineMin",	 	OutlineOut);
					mat.SetFloat	("_OutlineMax", 	OutlineIn);
				
				break;

			case TextBoxEffectType.SHADOW:
			case TextBoxEffectType.SHADOW_by_JM: 
				edgeIn = 0.53f;
				edgeOut = 0.44f;
				
				shaderName = _kSHADOW;
					mat = new Material( Shader.Find(shaderName) );
						
					mat.SetFloat	("_EdgeMin", 		EdgeOut);
					mat.SetFloat	("_EdgeMax", 		EdgeIn);
					
					mat.SetColor	("_ShadowColor",	shadowColor);
					mat.SetFloat	("_ShadowMin", 		ShadowOut);
					mat.SetFloat	("_ShadowMax", 		ShadowIn);
					mat.SetFloat	("_ShadowOffsetU", 	ShadowOffsetU);
					mat.SetFloat	("_ShadowOffsetV", 	ShadowOffsetV);
					mat.SetFloat	("_Alpha", 			Alpha);
				
				break;						

			}
			if (mat == null) return;
			
			mat.mainTexture = tex;
			Tk2dText.renderer.sharedMaterial = mat;
			effectMaterial = mat;
			
			return;
		}
	}
	
	/// <summary>
	/// Assigns through the properties, so each line rebuilds the material; the shadow case makes
	/// six rebuilds and sets the U offset to 0. Effect types other than those listed change
	/// nothing.
	/// </summary>
	public void ResetDefault() {
		
	    switch (EffectType) {
			
			case TextBoxEffectType.SMOOTH:
				EdgeIn = 0.55f;
				EdgeOut = 0.45f;
				break;
			case TextBoxEffectType.OUTLINE: 
				EdgeIn = 0.55f;
				EdgeOut = 0.45f;
				OutlineIn = 0.35f;
				OutlineOut = 0.25f;
				break;
			case TextBoxEffectType.SHADOW:
			case TextBoxEffectType.SHADOW_by_JM: 
				EdgeIn = 0.55f;
				EdgeOut = 0.45f;
				ShadowIn = 0.5f;
				ShadowOut = 0.3f;
				ShadowOffsetU = 0.0f;
				ShadowOffsetV = 0.001f;
				break;
			
		}
	}
	
	// =====================================
	// Implementation
	// =====================================
	
    public tk2dTextMesh Tk2dText {
        // RequireComponent normally keeps a tk2dTextMesh on the same GameObject, so the lookup
        // runs once and the result is cached.
        get {
            if (tk2dText == null) {
                tk2dText = gameObject.GetComponent<tk2dTextMesh>();
            }
            return tk2dText;
        }
    }
    

    
    /// <summary>
    /// UpdateEffect calls UpdateShaderValues when its checks pass, and the third line calls it
    /// again without those checks. In play mode the second call finds the key already cached; in
    /// edit mode it builds a second material.
    /// </summary>
    protected void UpdateValues() {
        UpdateFontSize();
        UpdateEffect();
        UpdateShaderValues();
    }
    

	public void ForceUpdate()
	{
		if (StyleData != null)
		{
			// The style is applied directly, because the setter applies only on change.
			ApplyStyle();
		}
	}
		
	
	
	/// <summary>
	/// Reassigns values to themselves only to run each setter's side effects, so the font scale is
	/// set twice and the material is rebuilt once per assignment.
	/// </summary>
	public void ForceValueReassign()
	{
		BaseFontSize = BaseFontSize;
		DesireFontSize = DesireFontSize;
		EdgeIn = EdgeIn;
		EdgeOut = EdgeOut;
		OutlineColor = OutlineColor;
		ShadowIn = ShadowIn;
		ShadowOut = ShadowOut;
		ShadowOffsetU = ShadowOffsetU;
		ShadowOffsetV = ShadowOffsetV;
		EffectType = EffectType;
		
	}
	

    void Awake()
    {

    }

    // Use this for initialization
    void Start () {
    }

    // Update is called once per frame
    void Update () {
    }
}


[Serializable]
public class tk2dTextBoxStyle
{
    public string 			styleName;

	public float 			shadowOffsetU;
	public TextBoxEffectType 	effectType;
	public bool 			useGradient;
	public float 			spacing;
	public bool				isFrontFirstDrawOrder;
	
	public float 			baseFontSize 	= 20;
	public float 			desireFontSize 	= 20;
	public float 			edgeOut = 0.45f;
	public float 			edgeIn = 0.55f;
	public Color 			outlineColor 	= Color.black;
	public float 			outlineOut 		= 0.25f;
	public float 			outlineIn 		= 0.35f;
	public Color 			shadowColor 	= Color.black;
	public float 			shadowOut 		= 0.3f;
	public float 			shadowIn 		= 0.5f;
	public float 			shadowOffsetV 	= 0.001f;
	
	public Color color		= Color.white;		// tk2dTextMesh helper
	public Color color2		= Color.white;		// tk2dTextMesh helper
}

[Serializable]
public class tk2dTextBoxStyleData : MonoBehaviour
{
	[SerializeField]
	public tk2dTextBoxStyle style = new tk2dTextBoxStyle();
	
    void OnDestory() 
	{
        style = null;
    }
	
}

/// <summary>
/// Helpers for tk2d sprites and text. GetComponentsInChildren is called with its default arguments,
/// so it includes the object itself and skips inactive children.
/// </summary>
public static class tk2dUtill 
{
	
	
	/// <summary>
	/// Shows sprite 0 from the collection of the first frame of the first clip before swapping the
	/// library. The new library needs at least one clip with at least one frame, or the index
	/// lookup throws.
	/// </summary>
	public static void SwitchAnimation(tk2dAnimatedSprite anispr, tk2dSpriteAnimation newanimation) 
	{
		Debug.Log( newanimation.name + " animation.clip.len:"+newanimation.clips.Length );
		
		anispr.SetSprite(newanimation.clips[0].frames[0].spriteCollection, 0);
		anispr.Library = newanimation;
	}
	
	/// <summary>
	/// Sets sprite id 0 of the new collection, then replaces the collection.
	/// </summary>
	public static void SwitchCollection(tk2dSprite spr, tk2dSpriteCollectionData newcollection) 
	{	
		spr.SetSprite(newcollection, 0);
		spr.Collection = newcollection;
	}
	
	
	
	/// <summary>
	/// Multiplies rather than sets the x scale, so -1 mirrors the sprites, a second call with -1
	/// restores them, and 1 leaves them unchanged.
	/// </summary>
	public static void Update2dSpriteFlip(float side_dir, GameObject go)
	{
		 tk2dSprite[] sprites = go.GetComponentsInChildren<tk2dSprite>();
		 foreach (tk2dSprite sprite in sprites)
		 {
			 Vector3 scale = sprite.scale;
			 scale.x *= side_dir;
			 sprite.scale = scale;
		 }
	}
	
	/// <summary>
	/// Sets the color alpha on every sprite and text mesh, and also the alpha of each text's
	/// _OutlineColor through renderer.material, which is the renderer's own material instance.
	/// </summary>
	public static void SetChildAlpha(GameObject go, float alpha)
	{
		tk2dSprite[] sprites = go.GetComponentsInChildren<tk2dSprite>();
		if (sprites != null) {
			foreach (tk2dSprite sprite in sprites) {
				Color color = sprite.color;
				color.a = alpha;
				sprite.color = color;
			}
		}

		tk2dTextMesh[] texts = go.GetComponentsInChildren<tk2dTextMesh>();
		if (texts != null) {
			foreach (tk2dTextMesh text in texts) {
				Color color = text.color;
				color.a = alpha;
				text.color = color;
				color = text.renderer.material.GetColor("_OutlineColor");
				color.a = alpha;
				text.renderer.material.SetColor("_OutlineColor",color);
			}
		}
		
	}
	
	
	/// <summary>
	/// Same effect as the GameObject overload, but on arrays gathered beforehand, so the hierarchy
	/// is not searched again; a null array is skipped.
	/// </summary>
	public static void SetChildAlpha(tk2dSprite[] sprs, tk2dTextMesh[] txts, float alpha)
	{
		if (sprs != null) {
			foreach (tk2dSprite sprite in sprs) {
				Color color = sprite.color;
				color.a = alpha;
				sprite.color = color;
			}
		}
			
		if (txts != null) {
			foreach (tk2dTextMesh text in txts) {
				Color color = text.color;
				color.a = alpha;
				text.color = color;
				color = text.renderer.material.GetColor("_OutlineColor");
				color.a = alpha;
				text.renderer.material.SetColor("_OutlineColor",color);
			}
		}
		
	}

	
	
		
	/// <summary>
	/// Only toggles renderer.enabled; the components and GameObjects stay active.
	/// </summary>
	public static void SetVisible(GameObject go, bool visible)
	{
		tk2dBaseSprite[] sprites = go.GetComponentsInChildren<tk2dBaseSprite>();
		foreach (tk2dBaseSprite sprite in sprites)
		{
			sprite.renderer.enabled = visible;
		}
		tk2dTextMesh[] texts = go.GetComponentsInChildren<tk2dTextMesh>();
		foreach (tk2dTextMesh text in texts)
		{
			text.renderer.enabled = visible;
		}
	}
	
	
	/// <summary>
	/// Packs the textures into one atlas with 1 pixel of padding and converts each rect to pixels
	/// with a top-left origin. The size is read after packing, because the packed texture's
	/// dimensions are used. For example, in a 256-pixel-tall atlas, y 0.75 and height 0.25 become y
	/// 0.25, then 64 pixels with height 64 after scaling, then y 0. Any exception is logged and
	/// null is returned.
	/// </summary>
	public static tk2dSpriteCollectionData BuildSpriteCollection(
		int atlas_width, 
		int atlas_height, Texture2D[] src_textures, string[] spr_names,
		 PivotType pivottype=PivotType.MIDDLE_CENTER
	) 
	{
		tk2dSpriteCollectionData collection = null;	
		
		try 
		{
			Texture2D packedTexture = new Texture2D( atlas_width, atlas_height, TextureFormat.ARGB32, false );
			packedTexture.wrapMode = TextureWrapMode.Clamp;
			packedTexture.filterMode = FilterMode.Point;
			Rect[] atlasData = packedTexture.PackTextures(src_textures, 1);
				
			Vector2 src_tex_size = new Vector2(packedTexture.width, packedTexture.height);
			Vector2[] texelSize = new Vector2[src_textures.Length];
			int index = 0;
			
			// Each texel size is the texture's size multiplied by the value returned for the pivot
			// type; null textures leave a zero vector.
			Vector2 ltPivotMulti = KyUtil.GetLTBasisPivotSizeMultiplier(pivottype);
			
	        for (index = 0; index < src_textures.Length; ++index)
			{
				Texture2D texture = src_textures[index];
				if (texture != null) {
					texelSize[index] = new Vector2( texture.width*ltPivotMulti.x, texture.height*ltPivotMulti.y );
				}
			}
			
			for (index = 0; index < atlasData.Length; ++index) 
			{
				Rect rt = atlasData[index];
				rt.y = 1-rt.y;
				rt = rt.Scale(src_tex_size);
				rt.y-=rt.height;
				atlasData[index] = rt;
	        }					
								
			collection = tk2dSpriteCollectionData.CreateFromTexture( 
				packedTexture, tk2dSpriteCollectionSize.PixelsPerMeter(1), 
				spr_names, 
				atlasData, texelSize
				
			);
		}
		catch (Exception e )
		{
			Debug.LogWarning( "FAILED.BuildSpriteCollection :"+e.ToString() );
			Debug.LogWarning( "FAILED.Texture Name :"+e.ToString() );
			return null;
		}
		
		
		
		return collection;
	}
	
	/// <summary>
	/// Loads each path from Resources and uses its last segment as the sprite name, so
	/// "ui/icons/star" gives "star". A texture that fails to load leaves a null slot and a null
	/// name. The loaded asset's filter mode is set to Point. error_l holds the path being processed
	/// so the log can name it. The inner overload catches its own exceptions, so its null return
	/// comes back here with sprite_names still filled.
	/// </summary>
	public static tk2dSpriteCollectionData BuildSpriteCollection(out string[] sprite_names, int atlas_width, int atlas_height, string[] tex_paths, 
		PivotType pivottype=PivotType.MIDDLE_CENTER) 
	{
		string error_l="";
		try 
		{
			Texture2D[] src_textures = new Texture2D[tex_paths.Length];
			sprite_names = new string[tex_paths.Length];
			for (int i = 0; i < tex_paths.Length; ++i)
			{	
				error_l = tex_paths[i];
				
				Texture2D tex = Resources.Load( tex_paths[i], typeof( Texture2D ) ) as Texture2D;
				if (tex != null) 
				{
						tex.filterMode = FilterMode.Point;
						src_textures[i] = tex;
						string[] tex_paths_in_sep = tex_paths[i].Split('/');
						sprite_names[i] = tex_paths_in_sep[tex_paths_in_sep.Length-1];
				}
			}
			return tk2dUtill.BuildSpriteCollection(atlas_width, atlas_height, src_textures, sprite_names, pivottype);
		}
		catch (Exception e )
		{
			Debug.LogWarning( "Failed.BuildSpriteCollection "+e.ToString() );
			Debug.LogWarning( "Problem Texture Name : "+error_l );

			sprite_names = null;
			return null;
		}
	}

}
