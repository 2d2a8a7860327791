namespace CustomControl.OrientAbleTextControls
{
	/// <summary>How OrientedTextLabel0 lays out its text.</summary>
	public enum Orientation
	{
		Rotate,
		Arc,
		Circle
	}

	/// <summary>Which way the text runs along an arc or circle.</summary>
	public enum Direction
	{
		Left
	}
}
