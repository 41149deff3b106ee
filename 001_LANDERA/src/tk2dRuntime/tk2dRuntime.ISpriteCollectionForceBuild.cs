using UnityEngine;

namespace tk2dRuntime
{
	/// <summary>
	/// Interface to force sprite collections to build themselves, used by TextMeshes and AnimatedSprites.
	/// </summary>
	public interface ISpriteCollectionForceBuild 
	{
		/// <summary>
		/// Returns true when the IForceBuild instance is using the specified sprite collection data.
		/// </summary>
		bool UsesSpriteCollection(tk2dSpriteCollectionData spriteCollection);
		
		/// <summary>
		/// Forces the sprite collection using this instance to rebuild.
		/// </summary>
		void ForceBuild();
	}
}
