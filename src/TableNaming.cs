/*
 * Enumerates two table naming options, ApplicationName as zero and CommentName as one.
 */
namespace SwdeFileModule
{
  public enum TableNaming
  {
    ApplicationName = 0,
    CommentName = 1,
  }
}
