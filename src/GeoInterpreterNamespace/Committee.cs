/*
 * Declares a single parameterless Commit method for implementers to provide.
 */
namespace SwdeFileModule.GeoInterpreterNamespace
{
  public interface Committee
  {
    void Commit();
  }
}
