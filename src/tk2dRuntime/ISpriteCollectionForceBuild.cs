namespace tk2dRuntime
{
	/// <summary>
	/// Interface used to rebuild tk2dSprite, before the prefab system builds the sprite collection codebehind.
	/// </summary>
	public interface ISpriteCollectionForceBuild
	{
		/// <summary>
		/// Reports whether this object depends on the given collection and so must be rebuilt with
		/// it.
		/// </summary>
		bool UsesSpriteCollection(tk2dSpriteCollectionData spriteCollection);
		void ForceBuild();
	}
}
