/*
 * Enumeration with two values, Forward as zero and Backward as one.
 */
namespace SwdeFileModule
{
  public enum Reasoning
  {
    Forward = 0,
    Backward = 1
  }
}
