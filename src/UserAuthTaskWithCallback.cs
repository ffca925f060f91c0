using MelriLor.PCubed.Tasks;
using System;

public class UserAuthTaskWithCallback : UserAuthTask
{
	#region Properties
	Action<bool> OnFinishCallback { get; set; }
	#endregion
	
	#region Constructor
	public UserAuthTaskWithCallback(Action<bool> onFinishCallback)
	{
		OnFinishCallback = onFinishCallback;
	}
	#endregion
	
	#region Override
	public override void Finish(ServerTaskMachine runner)
	{
		bool success = CurrentState == ServerTask.State.Success;
		
		// Need to call the base finish first so that the current login state will succeed.
		base.Finish(runner);
		
		if(OnFinishCallback != null)
			OnFinishCallback(success);
	}
	#endregion
}
