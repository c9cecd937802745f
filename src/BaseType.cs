/*
 * Enumerates six base type codes with explicit values zero through five.
 */
namespace SwdeFileModule
{
  public enum BaseType
  {
    RC = 0,
    RD = 1,
    RL = 2,
    RO = 3,
    RP = 4,
    RM = 5
  }
}
