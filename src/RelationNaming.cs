/*
 * Enumerates two relation naming options, RelationName as zero and CommentName as one.
 */
namespace SwdeFileModule
{
  public enum RelationNaming
  {
    RelationName = 0,
    CommentName = 1,
  }
}
