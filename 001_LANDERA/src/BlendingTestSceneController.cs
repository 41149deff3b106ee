/*
 * Test scene for colour mixing. Awake builds four base colours and six pairwise mix cases. Start
 * bakes an overlay blend of two textures into resultTexture once, through a shader blit. OnGUI's
 * PREV and NEXT buttons step a wrapping index through the cases, and each press calls TestMixing
 * to show the RYB-mixed colour on the result sprite and the three hair sprites.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Element Color mixing shader test
/// </summary>
public class BlendingTestSceneController : MonoBehaviour
{
	public tk2dSprite sprA;
	public tk2dSprite sprB;
	public tk2dSprite sprResult;
	public tk2dTextMesh txtResult;
	public tk2dSprite sprGrayHair;
	public tk2dSprite sprHueHair;
	public tk2dSprite sprOverlayHair;

	Color elfBase;
	Color dwarfBase;
	Color foxBase;
	Color humanBase;
	Color[] baseColors;

	public FBXCharacterController fbxChar;

	/// <summary>
	/// 합성 전 이미지
	/// </summary>
	public Texture2D srcTexture;

	/// <summary>
	/// 블랜딩할 이미지(쉐이더에선 투명도에 따라 변조되지 않도록 꼭 알파값이 1이 되어야 함.)
	/// </summary>
	public Texture2D overlayTexture;

	/// <summary>
	///  합성 후 이미지
	/// </summary>
	public Texture2D resultTexture;
	public TexelSprite tsprResult;

	/// <summary>
	/// Each case holds two indices into baseColors plus the label shown in txtResult.
	/// </summary>
	List<MixTest> mixTests = new List<MixTest>();

	struct MixTest
	{
		public int aIndex;
		public int bIndex;
		public string msg;
	}

	void Awake()
	{
		elfBase = KyUtil.FromRGBA255(255f, 193f, 131f, 255f);
		dwarfBase = KyUtil.FromRGBA255(196f, 85f, 80f, 255f);
		foxBase = KyUtil.FromRGBA255(112f, 190f, 156f, 255f);
		humanBase = KyUtil.FromRGBA255(55f, 110f, 159f, 255f);

		baseColors = new Color[] { elfBase, dwarfBase, foxBase, humanBase };

		// aIndex is left at its default of 0, so elf (baseColors[0]) is colour A in the first
		// three cases.
		mixTests.Add(new MixTest { bIndex = 1, msg = "elf + dwarf" });
		mixTests.Add(new MixTest { bIndex = 2, msg = "elf + fox" });
		mixTests.Add(new MixTest { bIndex = 3, msg = "elf + human" });
		mixTests.Add(new MixTest { aIndex = 1, bIndex = 2, msg = "dwarf + fox" });
		mixTests.Add(new MixTest { aIndex = 1, bIndex = 3, msg = "dwarf + human" });
		mixTests.Add(new MixTest { aIndex = 2, bIndex = 3, msg = "fox + human" });
	}

	/// <summary>
	/// -1 means no case has been shown yet: the first NEXT makes it 0, and the first PREV wraps it
	/// to 5 (Count - 1).
	/// </summary>
	int testIndex = -1;

	void Start()
	{
		// Baking runs only when no result texture was assigned in the inspector; srcTexture and
		// overlayTexture must then both be set, and the output size follows srcTexture.
		if (resultTexture == null)
		{
			resultTexture = new Texture2D(srcTexture.width, srcTexture.height);

			RenderTexture resultTarget = RenderTexture.GetTemporary(srcTexture.width, srcTexture.height);

			Material blitMaterial = new Material(Shader.Find("Photoshop/OverlayBlit"));
			blitMaterial.SetTexture("_SrcTex", srcTexture);

			// ReadPixels copies from the active render target, so the temporary target must be
			// active during the blit and the read, and is deactivated before it is released.
			RenderTexture.active = resultTarget;
			GL.Clear(true, true, Color.clear, 0.0f);
			Graphics.Blit(overlayTexture, resultTarget, blitMaterial);

			resultTexture.ReadPixels(new Rect(0f, 0f, resultTarget.width, resultTarget.height), 0, 0);
			resultTexture.Apply();
			RenderTexture.active = null;
			RenderTexture.ReleaseTemporary(resultTarget);
			resultTarget = null;
			Object.DestroyImmediate(blitMaterial);
			blitMaterial = null;
			tsprResult.renderer.material.mainTexture = resultTexture;
		}
	}

	void Update()
	{
	}

	void TestMixing()
	{
		// testIndex must already be in range; OnGUI wraps it before each call.
		var test = mixTests[testIndex];
		Color a = baseColors[test.aIndex];
		Color b = baseColors[test.bIndex];
		Color result = ColorMixing.RYBMixWithRGBs(new Color[] { a, b });
		sprA.color = a;
		sprB.color = b;
		sprResult.color = result;
		sprGrayHair.color = result;
		sprHueHair.renderer.material.SetColor("_TintColor", result);
		sprOverlayHair.renderer.material.SetColor("_TintColor", result);
		txtResult.text = string.Format("{0}", test.msg);
	}

	void OnGUI()
	{
		Rect r = new Rect(10, 10, 100, 100);
		if (GUI.Button(r, "PREV"))
		{
			--testIndex;
			if (testIndex < 0)
			{
				testIndex = mixTests.Count - 1;
			}
			TestMixing();
		}
		r.x += 110;
		if (GUI.Button(r, "NEXT"))
		{
			++testIndex;
			if (testIndex >= mixTests.Count)
			{
				testIndex = 0;
			}
			TestMixing();
		}
	}
}
