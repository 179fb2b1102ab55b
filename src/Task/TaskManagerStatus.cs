/*
 * Lists the five states a task manager can report, from Unstart to Stopped.
 */
namespace Zendarel.Task
{
	/// <summary>
	/// 任务管理器状态
	/// </summary>
	public enum TaskManagerStatus
	{
		Unstart,
		StartPending,
		Running,
		StopPending,
		Stopped
	}
}
