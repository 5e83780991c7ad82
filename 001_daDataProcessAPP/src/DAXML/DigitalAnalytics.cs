using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace DAXML
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class DigitalAnalytics
    {

        private DigitalAnalyticsOptions optionsField;

        [System.Xml.Serialization.XmlElementAttribute("Options", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DigitalAnalyticsOptions Options
        {
            get
            {
                return this.optionsField;
            }
            set
            {
                this.optionsField = value;
            }
        }

        public string Serialize()
        {
            string xmlstring = null;
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();

            // Remove XML directive, <xml version="1.0"...>
            settings.OmitXmlDeclaration = true;
            settings.Indent = true;

            // Remove all namespace declarations
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", "");

            using (XmlWriter xw = XmlWriter.Create(builder, settings))
            {
                serializer.Serialize(xw, this, namespaces);
                xmlstring = builder.ToString();
            }

            return xmlstring;
        }

        public static DigitalAnalytics Deserialize(string source)
        {
            XmlSerializer serializer =
                new XmlSerializer(typeof(DigitalAnalytics));

            XmlTextReader reader =
                new XmlTextReader(new StringReader(source));
            reader.XmlResolver = null;

            return
                (DigitalAnalytics)serializer.Deserialize(reader);
        }

    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DigitalAnalyticsOptions
    {

        private string sQLCommandTimeOutMultiplierField;

        private string oldestCutoffDateTimeField;

        private string processingCutoffDateTimeField;

        private string regularSQLTimeoutField;

        private string hugeSQLTimeoutField;

        private string diagnosticsFileName;

        private string keepIntermediateTablesIfExceptionThrown;

        private string keepIntermediateTablesAlways;


        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SQLCommandTimeOutMultiplier
        {
            get
            {
                return this.sQLCommandTimeOutMultiplierField.Trim();
            }
            set
            {
                this.sQLCommandTimeOutMultiplierField = value.Trim();
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string OldestCutoffDateTime
        {
            get
            {
                return this.oldestCutoffDateTimeField.Trim();
            }
            set
            {
                this.oldestCutoffDateTimeField = value.Trim();
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ProcessingCutoffDateTime
        {
            get
            {
                return this.processingCutoffDateTimeField.Trim();
            }
            set
            {
                this.processingCutoffDateTimeField = value.Trim();
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RegularSQLTimeout
        {
            get
            {
                return this.regularSQLTimeoutField.Trim();
            }
            set
            {
                this.regularSQLTimeoutField = value.Trim();
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string HugeSQLTimeout
        {
            get
            {
                return this.hugeSQLTimeoutField.Trim();
            }
            set
            {
                this.hugeSQLTimeoutField = value.Trim();
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DiagnosticsFileName
        {
            get
            {
                return this.diagnosticsFileName.Trim();
            }
            set
            {
                this.diagnosticsFileName = value.Trim();
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string KeepIntermediateTablesIfExceptionThrown
        {
            get
            {
                return this.keepIntermediateTablesIfExceptionThrown.Trim();
            }
            set
            {
                this.keepIntermediateTablesIfExceptionThrown = value.Trim();
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string KeepIntermediateTablesAlways
        {
            get
            {
                return this.keepIntermediateTablesAlways.Trim();
            }
            set
            {
                this.keepIntermediateTablesAlways = value.Trim();
            }
        }

    }

}
