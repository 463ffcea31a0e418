/// <summary>
/// An animation that is finished at once and only reports signalEvent as its current event.
/// </summary>
public class SignalAnimation : AnimationBase
{
	public string signalEvent;

	#region implemented abstract members of IAnimation

	public override string currentEvent
	{
		get
		{
			return signalEvent;
		}
	}

	public override bool isFinished
	{
		get { return true; }
	}

	#endregion
}
