/*
 * A format provider that turns a report and its entries into HTML or plain text by applying an XSL
 * transform. ConfigProperties edits the name and the "Text Style" and "Template File" properties
 * through FormProperties, and Validate checks them. PrepareTemplate copies the two properties into
 * fields that WriteReport then reads, so PrepareTemplate must run before WriteReport. WriteReport
 * first tries the configured template file and, if that attempt fails in any way, falls back to a
 * default template stored as a string resource, chosen by text style.
 */
using System;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.Xsl;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Security.Policy;

namespace BRALATIA.Format
{
    /// <summary>
    /// Summary description for TextAndHTMLFormat.
    /// </summary>
    public class TextAndHTMLFormat : BRALATIA.Framework.Format.BaseFormat
    {
        #region internal functions
        /// <summary>
        /// Converts the report into the XML shape templates expect: a vssactionroot element holding
        /// one report element (name plus generation time), followed by one entry element per item
        /// in array order. An empty array yields a report element with no entries.
        /// </summary>
        private static XmlDocument ReportToXmlDoc(BRALATIA.Framework.Configuration.Report report, BRALATIA.Framework.DataStore.Entry[] entryData)
        {
            DateTime nowTime = DateTime.Now;

            XmlDocument doc = new XmlDocument() ;
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", "")); 		

            XmlElement vssactionChild, reportChild ;
            vssactionChild = doc.CreateElement("", "vssactionroot", "");
            doc.AppendChild(vssactionChild);

            reportChild = doc.CreateElement("report");
            reportChild.SetAttribute("name", report.Name );
            reportChild.SetAttribute("date",nowTime.ToShortDateString()+" "+nowTime.ToShortTimeString()); 			
            vssactionChild.AppendChild(reportChild);

            for( int i = 0 ; i < entryData.Length ; i ++ )
            {
                reportChild = doc.CreateElement("entry");
                reportChild.SetAttribute("vssname", entryData[i].VssName); 			
                reportChild.SetAttribute("user", entryData[i].User); 			
                reportChild.SetAttribute("path", entryData[i].Path ); 			
                reportChild.SetAttribute("comment", entryData[i].Comment); 			
                reportChild.SetAttribute("date", entryData[i].VssDateTime);
                reportChild.SetAttribute("action", entryData[i].Action); 			
                reportChild.SetAttribute("version", entryData[i].Version.ToString()); 			
                vssactionChild.AppendChild(reportChild);
            }

            return doc ;
        }

        /// <summary>
        /// Reads the named XSLT text from the "Format.ResourceData" resources of the executing
        /// assembly and compiles it; the preview in FormProperties also calls this.
        /// </summary>
        public static XslTransform LoadTemplateFromResource(string templateName)
        {
            XslTransform xslt = new XslTransform();

            // Create the ResourceManager.
            ResourceManager manager = new ResourceManager(
                "Format.ResourceData", Assembly.GetExecutingAssembly());

            string contents = manager.GetString(templateName) ;

            XmlTextReader reader = new XmlTextReader(new StringReader(contents)) ;
            // Whitespace-only nodes in the stylesheet text are skipped while it loads.
            reader.WhitespaceHandling = WhitespaceHandling.None ;

            xslt.Load(reader, null, null);

            return xslt;
        }

        /// <summary>
        /// Returns null instead of throwing when the file cannot be loaded, for example when the
        /// path is empty or missing or the stylesheet is invalid.
        /// </summary>
        private static XslTransform LoadTemplateFromFile(string templateFileName)
        {
            XslTransform xslTransform = new XslTransform();

            try
            {
                xslTransform.Load(templateFileName);
            }
            catch
            {
                xslTransform = null;
            }

            return xslTransform ;
        }
        #endregion

        #region Member variables
        /// <summary>
        /// Set by PrepareTemplate and read by WriteReport; both stay null until PrepareTemplate has
        /// run.
        /// </summary>
        private string strCurrentTextStyle = null ;
        private string strCurrentTemplateXSLT = null ;
        #endregion

        #region Public functions
        public TextAndHTMLFormat() 
        {
            _description = "VSSAction Text and HTML format provider.";
            _properties = new NameValueCollection() ;
            _textStyles = new StringCollection() ;
            _textStyles.Add("HTML");
            _textStyles.Add("PlainText");
        }

        /// <summary>
        /// Seeds the dialog from the stored values, and if no text style is stored, records "HTML"
        /// both in the dialog and in the collection. On Cancel it returns false and leaves the name
        /// unchanged. On OK it replaces the whole collection with exactly the two values from the
        /// dialog.
        /// </summary>
        public override bool ConfigProperties(Object owner)
        {
            FormProperties formProperties = new FormProperties();

            formProperties.FormatName = this._name ;
            formProperties.TextStyle = this._properties.Get("Text Style") ;
            formProperties.TemplateFile = this._properties.Get("Template File");

            if( formProperties.TextStyle == null || formProperties.TextStyle =="" )
            {
                formProperties.TextStyle = "HTML" ;
				this._properties.Add("Text Style",formProperties.TextStyle);
			}

            if( DialogResult.OK != formProperties.ShowDialog((IWin32Window)owner) )
            {
                return false ;
            }

            // Update properties
            this._name = formProperties.FormatName ;

            // Clearing first keeps one value per key, because NameValueCollection.Add appends to
            // an existing key rather than replacing it.
            this._properties.Clear() ;
            this._properties.Add("Text Style", formProperties.TextStyle);
            this._properties.Add("Template File", formProperties.TemplateFile);

            return true ;
        }

        /// <summary>
        /// Returns false only when the "Template File" key is absent. An empty path still counts as
        /// prepared and sends WriteReport to the default template.
        /// </summary>
        public override bool PrepareTemplate()
        {
            strCurrentTemplateXSLT = this._properties["Template File"];

            if( strCurrentTemplateXSLT == null )
            {
                return false ;
            }

            strCurrentTextStyle = this._properties.Get("Text Style");

            return true ;
        }

        /// <summary>
        /// Returns an empty string when valid, otherwise a single message; the rules match the OK
        /// check in FormProperties, except that a missing key is allowed.
        /// </summary>
        public override string Validate()
        {
            string strErr = "";
            string strTemplate = this._properties["Template File"];

            if( this._name.Equals("") )
            {
                strErr = "Format name can not be empty.";
            }
            else if( strTemplate != null &&
                     !strTemplate.Equals("") &&
                     !File.Exists(strTemplate) )
            {
                strErr = "Template file does not exist.";
            }

            return strErr ;
        }

        /// <summary>
        /// Example: with an empty or unloadable template path, LoadTemplateFromFile returns null
        /// and the Transform call on it throws. The catch discards the writer, and the default
        /// template for the current style is used instead. A null style, as when PrepareTemplate
        /// has not run, selects the HTML default.
        /// </summary>
        public override string WriteReport(BRALATIA.Framework.Configuration.Report report, BRALATIA.Framework.DataStore.Entry[] entryData )
        {
            XmlDocument doc = ReportToXmlDoc(report, entryData);
            StringWriter stringWriter = new StringWriter();
            XslTransform xslTransform = null ;

            try
            {
                xslTransform = LoadTemplateFromFile(strCurrentTemplateXSLT);
                xslTransform.Transform(doc, null, stringWriter, null);
                return stringWriter.ToString() ;
            }
            catch
            {
                stringWriter = new StringWriter();
            }

            if( this.strCurrentTextStyle == "PlainText" )
            {
                xslTransform = LoadTemplateFromResource("defaultTextXslt");
            }
            else
            {
                xslTransform = LoadTemplateFromResource("defaultHtmlXslt");
            }
            // Output from a partly failed file transform was dropped above, so only the default
            // output is returned.
            xslTransform.Transform(doc, null, stringWriter, null);

            return stringWriter.ToString() ;
        }
        #endregion
    }
}
