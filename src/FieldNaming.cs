/*
 * Enumerates two field naming options, AttributeName as zero and CommentName as one.
 */
namespace SwdeFileModule
{
  public enum FieldNaming
  {
    AttributeName = 0,
    CommentName = 1,
  }
}
