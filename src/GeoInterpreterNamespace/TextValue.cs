/*
 * Contract for any type that can produce its value as a string.
 */
namespace SwdeFileModule.GeoInterpreterNamespace
{
  public interface TextValue
  {
    string GetValue();
  }
}
