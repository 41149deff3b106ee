/*
 * Builds a one-quad mesh the width and height of size, with UVs from 0 to 1. Callers can resize
 * the quad, move its far UV corner, or set the material tiling from the quad size in texture
 * pixels. BuildMesh must run first, because Resize and Remapping change its four vertices and UVs
 * in place.
 */
using UnityEngine;

//! シェーダでテクセルUVができず、ドットをスムースにする効果のシェーダが使えないのでメッシュでなんとかする.
[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class TexelSprite : MonoBehaviour
{
	[HideInInspector]
	public Material			material;
	[HideInInspector]
	public Vector2			size	= new Vector2(100, 100);
	protected Mesh			mesh;
	
	void Awake ()
	{
		mesh					= new Mesh();
		// DontSave keeps this runtime mesh out of saved scenes, which matters because the
		// component also runs in edit mode.
		mesh.hideFlags			= HideFlags.DontSave;
		GetComponent<MeshFilter>().mesh	= mesh;
		BuildMesh();
	}

	// Use this for initialization
	void Start ()
	{
	}

	public void BuildMesh()
	{
		mesh.Clear();
		Vector3[] verte			= new Vector3[4];
		Vector2[] texcoords		= new Vector2[4];
		int[] triangles			= new int[6];
		verte[0]				= new Vector3(0, 0, 0);
		verte[1]				= new Vector3(size.x, 0, 0);
		verte[2]				= new Vector3(0, size.y, 0);
		verte[3]				= new Vector3(size.x, size.y, 0);
		
		texcoords[0]			= new Vector2(0, 0);
		texcoords[1]			= new Vector2(1, 0);
		texcoords[2]			= new Vector2(0, 1);
		texcoords[3]			= new Vector2(1, 1);
		
		// The two triangles share the diagonal from vertex 1 to vertex 2. The quad's origin is its
		// bottom-left corner.
		triangles[0]			= 0;
		triangles[1]			= 2;
		triangles[2]			= 1;
		triangles[3]			= 1;
		triangles[4]			= 2;
		triangles[5]			= 3;
		
		mesh.vertices			= verte;
		mesh.uv					= texcoords;
		mesh.triangles			= triangles;
		mesh.RecalculateBounds();
		mesh.RecalculateNormals();
		if (material != null) renderer.material = material;
	}
	
	/// <summary>
	/// 大きさを変更する.
	/// </summary>
	/// <param name="newsize"></param>
	public void Resize(Vector2 newsize)
	{
		//! テクスチャタイリングは別物なのでRemappingも呼ぶみたいなことはしない.
		size					= newsize;
		Vector3[] verts			= mesh.vertices;
		verts[1].x				= size.x;
		verts[2].y				= size.y;
		verts[3].x				= size.x;
		verts[3].y				= size.y;
		
		mesh.vertices			= verts;
	}
	
	/// <summary>
	/// UV調整.
	/// </summary>
	public void Remapping(Vector2 newtexcoord)
	{
		Vector2[] texcoords		= mesh.uv;
		// Only the far corners move, so the UV range becomes 0 to newtexcoord.
		texcoords[1].x			= newtexcoord.x;
		texcoords[2].y			= newtexcoord.y;
		texcoords[3].x			= newtexcoord.x;
		texcoords[3].y			= newtexcoord.y;
	
		mesh.uv					= texcoords;
	}
	
	public void RemappingWithPixel(Vector2 pixelsize)
	{
		Texture2D tx			= renderer.material.mainTexture as Texture2D;
		// Pixel size divided by texture size: 32x16 on a 128x64 texture gives UV 0.25, 0.25. The
		// main texture must be a Texture2D.
		Remapping(pixelsize.DivEach(new Vector2(tx.width, tx.height)));
	}
	
	public void UpdateTextureTiling()
	{
		renderer.material.mainTextureScale	= this.TextureTilingSize;
	}
	
	public Vector2 TextureTilingSize {
		get {
			// A quad of 200x100 on a 100x50 texture tiles it twice in each direction.
			return new Vector2(size.x / renderer.material.mainTexture.width, size.y / renderer.material.mainTexture.height);
		}
	}
}
