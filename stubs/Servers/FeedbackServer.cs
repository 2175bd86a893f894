// Replacement feedback server (the product's feedback service can't be had): receives the posted
// CompactFeedbackMessage, checks that it is one, and stores it as a file in its folder.
using System;
using System.IO;
using System.Threading;
using System.Xml;

namespace Stubs.Servers
{
    public class FeedbackServer : SmallHttpServer
    {
        private readonly string _strFolder;
        private int _iCount;

        public FeedbackServer(int port, string strFolder) : base(port)
        {
            _strFolder = strFolder;
            Directory.CreateDirectory(strFolder);
        }

        protected override SmallHttpResponse Handle(SmallHttpRequest request)
        {
            if (request.Method != "POST")
                return SmallHttpResponse.Text(200, "feedback server: " + Directory.GetFiles(_strFolder, "feedback-*.xml").Length + " messages stored");

            var doc = new XmlDocument();
            try
            {
                doc.Load(new MemoryStream(request.Body));
            }
            catch (XmlException ex)
            {
                return SmallHttpResponse.Text(400, "not XML: " + ex.Message);
            }
            XmlElement root = doc.DocumentElement;
            if (root.LocalName != "CompactFeedbackMessage")
                return SmallHttpResponse.Text(400, "not a CompactFeedbackMessage: " + root.LocalName);

            string strFile = Path.Combine(_strFolder, string.Format("feedback-{0:yyyyMMdd-HHmmss}-{1}.xml", DateTime.Now, Interlocked.Increment(ref _iCount)));
            doc.Save(strFile);
            Console.WriteLine("stored {0}: {1} <{2}>, {3} {4} build {5}: {6}", strFile, Field(root, "SenderName"), Field(root, "SenderMail"),
                Field(root, "ProductId"), Field(root, "ProductVersion"), Field(root, "ProductBuild"), Field(root, "Tagline"));
            return SmallHttpResponse.Text(200, "stored " + Path.GetFileName(strFile));
        }

        private static string Field(XmlElement root, string strName)
        {
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.LocalName == strName)
                    return node.InnerText;
            }
            return null;
        }
    }
}
