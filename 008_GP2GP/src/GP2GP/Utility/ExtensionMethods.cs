using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using System.Globalization;

namespace GP2GP.Utility
{
   /// <summary>
   /// Extension methods for the GP2GP project.
   /// Pleas use these methods to avoid reinventing the wheel yet again
   /// </summary>
   public static class ExtensionMethods
   {
       /// <summary>
       /// Extention method for List[string] - 
       /// Creates a single string using each component of the array seperated by a space character.
       /// </summary>
       /// <param name="lst">this array of strings</param>
       /// <returns>The single contatenated string with spaces</returns>
       public static string showAll(this  List<string> lst)
      {
         // Every element, including the last, is followed by a space, so ["a","b"] gives "a b "
         // and an empty list gives "". A null list throws.
         string all = "";
         foreach (string element in lst)
         {
            all += element + " ";
         }
         return all;
      }

       /// <summary>
       /// Extention method for ReadOnlyCollection[string] - 
       /// Creates a single string using each component of the array seperated by a space character.
       /// </summary>
       /// <param name="lst">this array of strings</param>
       /// <returns>The single contatenated string with spaces</returns>
       public static string showAll(this ReadOnlyCollection<string> lst)
      {
         // Same output as the List overload: a trailing space after each element, and "" for an
         // empty collection.
         string all = "";
         foreach (string element in lst)
         {
            all += element + " ";
         }
         return all;
      }

       /// <summary>
       /// This is a safe way to get the value out of an element even if the element doesnt exist.
       /// It will return an empty string if the element does not exist.
       /// </summary>
       /// <param name="element">this element</param>
       /// <param name="attributeName">The attribute name to search for</param>
       /// <returns>blank string or the element value</returns>
       public static string safeAttributeValue(this XElement element, string attributeName)
      {
         string retval = "";
         // A missing attribute makes Attribute() return null, and reading .Value then throws; the
         // empty catch turns that, or a null element, into "".
         try
         {
            retval = element.Attribute(attributeName).Value;
         }
         catch { }
         return retval;
      }

       /// <summary>
       /// This is a safe way to get the value out of an element even if the element doesnt exist.
       /// It will return an empty string if the element does not exist.
       /// </summary>
       /// <param name="element">this element</param>
       /// <returns>blank string or an element value</returns>
       public static string safeValue(this XElement element)
      {
         string retval = "";
         // A null element throws on .Value; the catch turns it into "". A present element gives
         // its concatenated descendant text.
         try
         {
            retval = element.Value;
         }
         catch { }
         return retval;
      }

       /// <summary>
       /// This is a safe way to get the value out of an attribute even if the attribute doesnt exist.
       /// It will return an empty string if the attribute does not exist.
       /// </summary>
       /// <param name="attribute">this attribute</param>
       /// <returns>blank string or the attribute value</returns>
      public static string safeValue(this XAttribute attribute)
      {
         string retval = "";
         // Lets callers chain element.Attribute(x).safeValue() without checking for null first.
         try
         {
            retval = attribute.Value;
         }
         catch { }
         return retval;
      }

       /// <summary>
       /// This is a safe way to get the value of a namespaced attribute out of an namespaced element even if the element doesnt exist.
       /// It will return an empty string if the element does not exist.
       /// </summary>
       /// <param name="element">this element</param>
       /// <param name="elementName">The namespaced name of the element you are looking for</param>
       /// <param name="attributeName">The name of the attribute that you are trying to get</param>
       /// <returns>blank string or the element attribute value</returns>
       public static string safeElementAttributeValue(this XElement element, XName elementName, string attributeName)
      {
         // Fails fast when the name has no namespace. Element lookup matches the namespace
         // exactly, so an unqualified name would never find an HL7 element and would silently
         // return "".
         if(string.IsNullOrEmpty(elementName.NamespaceName)){
            throw new Exception("You must specify a namespace in a call to the function 'safeElementAttributeValue'");
         }
         string retval = "";
         // A missing child element or attribute gives "" rather than an exception.
         try
         {
            retval = element.Element(elementName).Attribute(attributeName).Value;
         }
         catch { }
         return retval;
      }

       /// <summary>
       /// Use this to find the effective time on wellformed GP2GP clinical statements
       /// Deal with dates such as
       /// <effectiveTime value="201212021304" />
       ///<effectiveTime value="20120222"/>
       /// </summary>
       /// <param name="effectiveTime">This element</param>
       /// <returns>The date that this clinical statement was effective. Returns MinValue if there is no effective date</returns>
      public static DateTime safeGetDate(this XElement effectiveTime)
      {
         DateTime meaningfulDate = DateTime.MinValue;
         // 201212021304
         string[] formats = new string[] { "yyyyMMdd", "yyyyMMddHHmmss", "yyyyMMddHHmm","yyyyMMddHHmmsss","yyyyMMddHHmmsss+0000" };
         // for now ignore those releases with simply the year
         try
         {
            string val = effectiveTime.Attribute("value").Value;
            // On any failure (missing element, missing attribute, unmatched format),
            // meaningfulDate stays DateTime.MinValue, so callers must treat MinValue as "no date".
            meaningfulDate = DateTime.ParseExact(val, formats, new CultureInfo("en-US"), DateTimeStyles.None);
         }
         catch { }
         return meaningfulDate;
      }

       /// <summary>
       /// Use this to find the effective time on wellformed GP2GP clinical statements
       /// Deal with dates such as
       ///<effectiveTime><low value="201201011200"/><high value="201201021300"/></effectiveTime>
       /// </summary>
       /// <param name="effectiveTime">This element</param>
       /// <param name="highlow">the hight or low element</param>
       /// <returns>The date that this clinical statement was effective. Returns MinValue if there is no effective date</returns>
      public static DateTime safeGetHighLowDate(this XElement effectiveTime, string highlow)
      {
         DateTime meaningfulDate = DateTime.MinValue;
         // Fewer formats than safeGetDate, so values with seconds plus an offset parse there but
         // return MinValue here.
         string[] formats = new string[] { "yyyyMMdd", "yyyyMMddHHmmss", "yyyyMMddHHmm" };
         
         try
         {
            XNamespace ns = "urn:hl7-org:v3";
            // highlow is the bare local name, for example "low" or "high", and it is qualified
            // with the HL7 namespace here.
            string val = effectiveTime.Element(ns+highlow).Attribute("value").Value;
            meaningfulDate = DateTime.ParseExact(val, formats, new CultureInfo("en-US"), DateTimeStyles.None);
         }
         catch { }
         return meaningfulDate;
      }

      /// <summary>
      /// Returns a code element
      /// </summary>
      /// <param name="baseElement">the non-namespaced element to use</param>
      /// <param name="code">the code</param>
      public static XElement safeGetCode(this XElement baseElement, Code code)
      {
         XNamespace ns = "urn:hl7-org:v3";
         // AttributeHelper returns null for empty values, and XElement skips null content, so
         // empty code fields produce no attribute at all rather than code="".
         XElement retElement = new XElement(ns + "code"
            , AttributeHelper("code", Code.RenderCodeValue(code.code))
            , AttributeHelper("codeSystem", code.codeSystem)
            , AttributeHelper("codeSystemName", code.codeSystemName)
            , AttributeHelper("displayName", code.displayName));

         return retElement;
      }

      /// <summary>
      /// Returns a code element
      /// </summary>
      /// <param name="baseElement">the non-namespaced element to use</param>
      /// <param name="code">the code</param>
      public static XElement safeGetCodeWithOrigText(this XElement baseElement, Code code)
      {
         XNamespace ns = "urn:hl7-org:v3";
         XElement retElement = new XElement(ns + "code"
            , AttributeHelper("code", Code.RenderCodeValue(code.code))
            , AttributeHelper("codeSystem", code.codeSystem)
           , AttributeHelper("codeSystemName", code.codeSystemName)
            , AttributeHelper("displayName", code.displayName));

         // originalText is added as a child element only when it is non-empty.
         if (!String.IsNullOrEmpty(code.originalText))
         {
        
            retElement.Add(new XElement(ns + "originalText", code.originalText));
         }

         return retElement;
      }

      /// <summary>
      /// The CIMS specification requires UTF-8 characters to be included in XSI values, 
      /// which can be done by including an xsi.type attribute
      /// </summary>
      /// <param name="baseElement">the non-namespaced element to use</param>
      /// <param name="code">the code</param>
      public static XElement safeGetXSIValueDEPRECIATED(this XElement baseElement, Code code)
      {
         XNamespace ns = "urn:hl7-org:v3";
         XNamespace xsins = "http://www.w3.org/2001/XMLSchema-instance";

         // The xsi:type attribute uses the XML Schema instance namespace, so it is serialised with
         // an xsi prefix.
         XElement retElement = new XElement(ns + "value",
             new XAttribute(xsins + "type", "CD"),
             AttributeHelper("code", Code.RenderCodeValue(code.code)),
            AttributeHelper("codeSystem", code.codeSystem),
            AttributeHelper("codeSystemName", code.codeSystemName),
            AttributeHelper("displayName", code.displayName));

         if (!String.IsNullOrEmpty(code.originalText))
         {

            retElement.Add(new XElement(ns + "originalText", code.originalText));
         }

         return retElement;
      }

      /// <summary>
      /// Util method to provide an attribute - checks for a null value and returns null if there is none
      /// </summary>
      /// <param name="name">name used</param>
      /// <param name="value">value used</param>
      private static XAttribute AttributeHelper(string name, string value)
      {
         // Returning null rather than an attribute lets callers pass the result straight into an
         // XElement constructor, which ignores nulls.
         if (String.IsNullOrEmpty(value))
            return null;
         else
            return new XAttribute(name, value);
      }


      #region Value and Code Display Formatting for Extensions

      public static string dateDisplayFormatter(this string lDate, string hDate = "")
      {
         string lRet = string.Empty;
         string hRet = string.Empty;
         try
         {
            // A yyyyMMdd value is shown as dd/MM/yyyy, for example "20120222" becomes
            // "22/02/2012". Anything unparseable, including null or "", is returned unchanged.
            lRet = DateTime.ParseExact(lDate, "yyyyMMdd", CultureInfo.InvariantCulture)
               .ToString("dd/MM/yyyy");
         }
         catch
         {
            lRet = lDate;
         }
         try
         {
            hRet = DateTime.ParseExact(hDate, "yyyyMMdd", CultureInfo.InvariantCulture
               ).ToString("dd/MM/yyyy");
         }
         catch
         {
            hRet = hDate;
         }
         // " to " appears only when both sides are non-empty. ("20120101", "") gives "01/01/2012";
         // ("20120101", "20120202") gives "01/01/2012 to 02/02/2012".
         return lRet + ((string.IsNullOrEmpty(lRet) || string.IsNullOrEmpty(hRet)) ? string.Empty : " to ") + hRet;
      }

      public static string dateStartEndDisplayFormatter(this string lDate, string hDate)
      {
         string lRet = string.Empty;
         string hRet = string.Empty;
         try
         {
            lRet =  " Start: " + DateTime.ParseExact(lDate, "yyyyMMdd", CultureInfo.InvariantCulture)
               .ToString("dd/MM/yyyy");
         }
         catch
         {
            // An unparseable, non-empty value is still labelled so the raw text is shown; an empty
            // or null value leaves the part blank.
            if (!string.IsNullOrEmpty(lDate))
            {
               lRet =  " Start: "+ lDate;
            }
         }
         try
         {
            hRet = " End: " + DateTime.ParseExact(hDate, "yyyyMMdd", CultureInfo.InvariantCulture).ToString("dd/MM/yyyy");
         }
         catch
         {
            if (!string.IsNullOrEmpty(hDate))
            {
               hRet =  " End: " + hDate;
            }
         }
         // Each part already carries a leading space and label, for example " Start: 01/01/2012...
         // End: 02/02/2012". "..." is added only when both parts exist.
         return lRet + ((string.IsNullOrEmpty(lRet) || string.IsNullOrEmpty(hRet)) ? string.Empty : "...") + hRet;
      }

      /// <summary>
      /// Convert a yyyyMMddHHmmss or yyyyMMdd string to a formatted date string
      /// </summary>
      public static string dateTimeDisplayFormatter(this string datime)
      {
         string lRet = string.Empty;
         try
         {
            // Anything longer than eight characters must be exactly yyyyMMddHHmmss. A 12-digit
            // "201212021304" fails to parse and is returned raw.
            if (datime.Length > 8)
            {
               lRet = DateTime.ParseExact(datime, "yyyyMMddHHmmss", CultureInfo.InvariantCulture)
           .ToString("dd/MM/yyyy HH:mm");               
            }
            else
            {
               lRet = DateTime.ParseExact(datime, "yyyyMMdd", CultureInfo.InvariantCulture)
           .ToString("dd/MM/yyyy");
            }
         }
         catch 
         {
            // Null input throws on .Length and lands here too, returning null.
            lRet = datime;
         }
         return lRet;
      }

      /// <summary>
      /// Returns the display name or if empty the original text
      /// </summary>
      /// <param name="et"></param>
      public static string getTextFromCode(this Code et)
      {
         string lRet = string.Empty;
         if(et != null)
         {
            // displayName wins. If it is empty, originalText is returned, which may itself be
            // null.
            lRet = string.IsNullOrEmpty(et.displayName) ? et.originalText : et.displayName;
         }

         return lRet;
      }

      /// <summary>
      /// Returns the display name or if empty the original text
      /// </summary>
      /// <param name="vt"></param>
      public static string getTextFromValue(this Value vt)
      {
         string lRet = string.Empty;
         if (vt != null)
         {
            lRet = string.IsNullOrEmpty(vt.displayName) ? vt.originalText : vt.displayName;
         }

         return lRet;
      }

      /// <summary>
      /// Returns a nice printable date format dd/mm/yyyy else string empty
      /// </summary>
      /// <param name="dt"></param>
      public static string dateFormatterIgnoreMinValue(this DateTime dt)
      {
         string retVal = string.Empty;
         try
         {
            // MinValue is the "no date" sentinel from safeGetDate and safeGetHighLowDate, so it
            // renders as "".
            if (dt != DateTime.MinValue)
            {
               retVal = dt.ToString("dd/MM/yyyy");
            }
         }
         catch { }

         return retVal;
      }

      #endregion
   }
}
