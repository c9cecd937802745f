/*
 * Provides value classes whose constructors parse a string into a typed field, and a helper that
 * builds a column definition phrase. A static table maps two-letter codes to AttributeType. Parse
 * errors surface as exceptions from the constructors.
 */
using System;
using System.Data.OleDb;
using System.Collections.Generic;


namespace SwdeFileModule
{
  public class FieldType
  {
    public FieldType(string val) { }

    /// <summary>
    /// Yields the name followed by the type, so fieldName X with typeName DOUBLE gives X DOUBLE;
    /// length is not used.
    /// </summary>
    public static string GetSqlColumnCreatePhrase(string typeName, string fieldName, int length)
    { return fieldName + " " + typeName; }
  }

  public class Types
  {
    public class Float : FieldType { private double var; public Float(string val) : base(val) { var = double.Parse(val); } }
    public class Text : FieldType { private string var; public Text(string val) : base(val) { var = val; } }
    public class Integer : FieldType { private int var; public Integer(string val) : base(val) { var = int.Parse(val); } }

    public class Fraction : FieldType
    {
      private string whole;
      private string numerator;
      private string denominator;

      public Fraction(string val)
        : base(val)
      {
        // Example: 1/2/3 gives whole 1, numerator 2 and denominator 3. 2/3 gives numerator 2 and
        // denominator 3 with no whole part. Text without a slash throws an index exception.
        string[] splitted = val.Split('/');
        if (splitted.Length > 2)
        {
          whole = splitted[0];
          numerator = splitted[1];
          denominator = splitted[2];
        }
        else
        {
          numerator = splitted[0];
          denominator = splitted[1];
        }
      }
    }

    /// <summary>
    /// Only the exact string 0 is false; anything else, including an empty string, is true.
    /// </summary>
    public class Logical : FieldType { private bool var; public Logical(string val) : base(val) { if (val == "0") var = false; else var = true; } }
    /// <summary>
    /// Parsed with the current culture; Time and Time_Date parse the same way.
    /// </summary>
    public class Date : FieldType { public DateTime var; public Date(string val) : base(val) { var = DateTime.Parse(val); } }

    public class Time : Date { public Time(string val) : base(val) { } }
    public class Time_Date : Date { public Time_Date(string val) : base(val) { } }
  }

  public static class FieldTypeOrganizer
  {
    public static SortedList<string, AttributeType> MiddleTypes;

    /// <summary>
    /// Several codes share a target: two map to Varchar and three to DATE. TIME and DATETIME are
    /// not used here.
    /// </summary>
    static FieldTypeOrganizer()
    {
      MiddleTypes = new SortedList<string, AttributeType>();
      MiddleTypes.Add("ZN", AttributeType.Varchar);
      MiddleTypes.Add("FL", AttributeType.DOUBLE);
      MiddleTypes.Add("NO", AttributeType.DECIMAL);
      MiddleTypes.Add("UL", AttributeType.Varchar);
      MiddleTypes.Add("LN", AttributeType.BIT);
      MiddleTypes.Add("DN", AttributeType.DATE);
      MiddleTypes.Add("HR", AttributeType.DATE);
      MiddleTypes.Add("DH", AttributeType.DATE);
    }
  }

  public enum AttributeType
  {
    Varchar = 128,
    DOUBLE = 129,
    DECIMAL = 130,
    BIT = 131,
    DATE = 132,
    TIME = 133,
    DATETIME = 134
  }
}
