/*
 * Writes a FeedbackSettings instance as a FeedbackSettings root element in the settings namespace,
 * with Name, Mail and Type as child elements. FeedbackSettingsSerializer calls
 * Write3_FeedbackSettings from its Serialize override.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Shared.FeedbackClient.XML
{
    public class XmlSerializationWriterFeedbackSettings : XmlSerializationWriter
    {
        public void Write3_FeedbackSettings(object o)
        {
            WriteStartDocument();
            // A null object is written as an empty root element. The reader turns that element
            // back into a default instance, not into null.
            if (o == null)
            {
                WriteEmptyTag(@"FeedbackSettings", @"http://www.vendor.example/COMPACT_FEEDBACK_SETTINGS");
                return;
            }
            TopLevelElement();
            Write2_FeedbackSettings(@"FeedbackSettings", @"http://www.vendor.example/COMPACT_FEEDBACK_SETTINGS", ((global::Shared.FeedbackClient.XML.FeedbackSettings)o), false, false);
        }
    
        void Write2_FeedbackSettings(string n, string ns, global::Shared.FeedbackClient.XML.FeedbackSettings o, bool isNullable, bool needType) {
            if ((object)o == null) { if (isNullable) WriteNullTagLiteral(n, ns); return; }
            // The only caller passes needType false, so an instance of a subclass is refused with
            // an exception rather than written without its type.
            if (!needType) { System.Type t = o.GetType(); if (t != typeof(global::Shared.FeedbackClient.XML.FeedbackSettings)) throw CreateUnknownTypeException(o); }

            WriteStartElement(n, ns, (object)o, false, null);

            if (needType) WriteXsiType(null, @"http://www.vendor.example/COMPACT_FEEDBACK_SETTINGS");
            // WriteElementString writes nothing for a null string. A null Name or Mail is
            // therefore simply absent from the output and reads back as null.
            WriteElementString(@"Name", @"http://www.vendor.example/COMPACT_FEEDBACK_SETTINGS", ((global::System.String)o.Name));
            WriteElementString(@"Mail", @"http://www.vendor.example/COMPACT_FEEDBACK_SETTINGS", ((global::System.String)o.Mail));
            // Type is always written, as invariant digits from XmlConvert; for example, 2 becomes
            // "2".
            WriteElementStringRaw(@"Type", @"http://www.vendor.example/COMPACT_FEEDBACK_SETTINGS", System.Xml.XmlConvert.ToString((global::System.Int32)((global::System.Int32)o.Type)));
            WriteEndElement(o);
        }
    
        protected override void InitCallbacks() {
        }
    }
}
