/*
 * Delegate type for callbacks that receive a ProgressInfo instance.
 */
namespace SwdeFileModule
{
  public delegate void GetProcessInfo(ProgressInfo inf);
}
