namespace Velletra.Holo.HoloComponents
{
	/// <summary>
	/// Well-known type ids of components whose ids are kept in one enum.
	/// </summary>
	public enum HoloComponentType : ushort
	{
		AnimationClip = 110,
		AudioAsset = 120,
		CuttingPlane = 130,
	}

	/// <summary>
	/// What an animation does past its last keyframe; stored as an int.
	/// </summary>
	public enum AnimationSequenceBoundaryBehaviorEnum
	{
		Clamp = 0,
	}
}
