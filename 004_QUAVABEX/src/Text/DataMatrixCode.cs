/*
 * Plain data holder with settable string fields, a nullable date and a flag; nothing here parses
 * or validates, so any field may stay null.
 */
using System;

namespace QUAVABEX.Text
{

  public class DataMatrixCode
  {
    public String PPN
    {
      get;
      set;
    }

    public String GTIN
    {
      get;
      set;
    }

    public String Seriennummer
    {
      get;
      set;
    }

    public String Chargenbezeichnung
    {
      get;
      set;
    }

    public DateTime? Verfalldatum
    {
      get;
      set;
    }

    public bool HasVerfalldatumTag
    { 
      get; set;
    }
  }
}
