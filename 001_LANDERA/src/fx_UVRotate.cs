/*
 * Plays a sprite-sheet flipbook by moving the material's texture offset one cell every m_Speed
 * seconds, from a coroutine. Start caches the material and the start-cell offset, and the loop
 * returns to that offset after m_Cycles steps. With the vertex-move shader, the height values are
 * rescaled by world scale on each step.
 */
using UnityEngine;
using System.Collections;

public class fx_UVRotate : MonoBehaviour {
	
	private Material mat;
	
	private bool shaderCheck = true;
	
	
	
	public Vector2 m_SliceVal = new Vector2 (1, 1);
	public float m_Speed = 0.25f; // 애니메이션 속도
	public int m_Cycles = 1;  // 애니메이션 반복 횟수
	public bool moveXY = false; // 그림을 옆으로 움직이게 할것인지 체크
	public Vector2 m_moveXY_Val = new Vector2(0,0); // 그림을 옆이동 시키는 속도
	public int m_StartCycle = 0; // 시작하는 애니메이션 순번
	
	
	private Vector2 UV_height;
	
	private Vector2 m_proto;
	
	void Start () {
		
		mat = renderer.material;
		
		// The offset is the start cell's column and row. For a 4x2 sheet with start 5: x = 0.25 *
		// (5 % 4) = 0.25 and y = 1 - 0.5 * (1 + 1) = 0.
		m_proto 
			= new Vector2( (1/m_SliceVal.x) *  (m_StartCycle % m_SliceVal.x)
			               , 1-(1/m_SliceVal.y) * (Mathf.Floor(m_StartCycle/m_SliceVal.x)+1));
		
		if (mat.shader.name == "FX/vertexMove_alphaBlend") {
			shaderCheck = true;
			UV_height = new Vector2(mat.GetFloat("_xHeight"),mat.GetFloat("_yHeight"));
		}
		
		 StartCoroutine( IE_Play_UI() );

	}
	
	/// <summary>
	/// On first activation this runs before Start, while mat is still null, so that coroutine ends
	/// at once.
	/// </summary>
	void OnEnable () {
		
		StartCoroutine ( IE_Play_UI() );

	}
	IEnumerator IE_Play_UI () {
		if(mat != null) 
		{
			mat.mainTextureOffset = m_proto;
			
			
			
			int count = m_StartCycle;
		
			while (true)
			{
				if(moveXY == false)
				{
					mat.mainTextureScale = new Vector2(1/m_SliceVal.x, 1/m_SliceVal.y);
					mat.mainTextureOffset += new Vector2(1/m_SliceVal.x,0);
					// Past the last column, x goes back to 0 and the offset drops one row.
					if(mat.mainTextureOffset.x >= 1)
					{	//마지막줄 한판 더 돌게함
						mat.mainTextureOffset -= new Vector2(mat.mainTextureOffset.x, 1/m_SliceVal.y);
					}
				}
				else
				{
		
					mat.mainTextureScale = new Vector2(1/m_SliceVal.x, 1/m_SliceVal.y);
					mat.mainTextureOffset += new Vector2((1/m_SliceVal.x) * m_moveXY_Val.x,(1/m_SliceVal.y) * m_moveXY_Val.y);
		
				}			
				count++;
				if(count > m_Cycles)
				{
					count = m_StartCycle;
					mat.mainTextureOffset = m_proto;
				}
				
				
				if (shaderCheck == true) {
					mat.SetFloat("_xHeight",UV_height.x * transform.lossyScale.x);
					mat.SetFloat("_yHeight",UV_height.y * transform.lossyScale.y);
				}

				yield return new WaitForSeconds(m_Speed);
		
			}
		}
	}
}
