/*
 * Loads an XML file into a tree of KeysValuator nodes. Each node holds its element's value
 * attribute and its children keyed by theirs. External resources are not resolved while loading,
 * and GetValues returns the tree built in the constructor.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;


namespace SwdeFileModule
{
  public class XmlValuator
  {
    public class KeysValuator
    {
      public string value;
      public SortedList<String, KeysValuator> values;
    }

    private KeysValuator values;

    private XmlDocument optionDocument = new XmlDocument();

    /// <summary>
    /// Loads the option tree from the root element of the document.
    /// </summary>
    public XmlValuator(String fileName)
    {
      using (FileStream optionFile = File.OpenRead(fileName))
      {
        optionDocument.XmlResolver = null;
        optionDocument.Load(optionFile);
      }

      values = new KeysValuator();
      ReadLevel(values, optionDocument.DocumentElement);
    }
    /// <summary>
    /// Fills one node and returns its value so the caller can use it as a key. Every child node,
    /// text and comments included, needs a value attribute, and two siblings with the same value
    /// throw on Add.
    /// </summary>
    private String ReadLevel(KeysValuator keysValuator, XmlNode node)
    {
      keysValuator.value = node.Attributes["value"].Value;

      if (node.HasChildNodes)
      {
        keysValuator.values = new SortedList<string, KeysValuator>();
        KeysValuator derivateValuator;
        foreach (XmlNode xmlnode in node)
        {
          derivateValuator = new KeysValuator();
          keysValuator.values.Add(ReadLevel(derivateValuator, xmlnode), derivateValuator);
        }
      }
      else
      {
        // A leaf has null here rather than an empty list.
        keysValuator.values = null;
      }
      return keysValuator.value;
    }

    public KeysValuator GetValues() { return values; }

  }
}
