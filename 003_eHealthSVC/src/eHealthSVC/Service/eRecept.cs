/*
 * Signs one element of an ePrescription SOAP request in place. Each public method loads the file
 * at Presense.hPath and locates the prescription record, its cancellation data or its invalidation
 * data. It passes that element's outer XML to EhealthCryptoController for signing by the health
 * professional and replaces the element's children with the children of the signed result. It then
 * saves the document to both Presense.hPath and Program.Response. The V4 methods find the element
 * by a fixed envelope path in the b2b v4 namespace; the V5 methods take the first element with
 * that local name in any namespace.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

using eHealth.ServiceConnection;
using Iam.Client;

namespace eHealthSVC.Service
{
	class eRecept
    {
		/// <summary>
		/// Applies the same signing to a request held in a string. If no element matches, or any
		/// step throws, it prints the error and returns the request unchanged instead of
		/// rethrowing.
		/// </summary>
		private static string SignXmlDocumentByHealthProfessional(string request, string rootElement)
		{
			var signedRequest = request;

			try
			{

				var document = new XmlDocument();
				document.LoadXml(request);
				XmlNode node = document.SelectSingleNode(string.Format("//*[local-name()='{0}']",
					rootElement));

				if (node != null)
				{
					var signedXmlDocument = new EhealthCryptoController().SignXmlDocumentByHealthProfessional(node.OuterXml);
					XmlDocument xmldoc = new XmlDocument();
					xmldoc.LoadXml(signedXmlDocument);
					// Only the signed root's inner XML is copied. The original element keeps its
					// own attributes and namespace declarations, and its children become the
					// signed root's children.
					node.InnerXml = xmldoc.DocumentElement.InnerXml;

					// signedRequest is replaced only after every step has succeeded, so a failure
					// anywhere leaves the input string as the return value.
					signedRequest = document.OuterXml.ToString();
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Chyba pri podpisovaní­ záznamu!\r\n" + ex.Message);
			}

			return signedRequest;
		}

		//podpis preskripčného záznamu v4
		public void PodpisV4Predpis()
        {
            try
            {
                Console.WriteLine("Podpis preskripčného záznamu.");

                XmlDocument document = new XmlDocument();
                // Loading with PreserveWhitespace off drops insignificant whitespace, so the outer
                // XML sent for signing does not depend on how the input file is indented.
                document.PreserveWhitespace = false;
                document.Load(Presense.hPath);

                XmlNamespaceManager xnm = new XmlNamespaceManager(document.NameTable);
                xnm.AddNamespace("SOAP-ENV", "http://schemas.xmlsoap.org/soap/envelope/");
                xnm.AddNamespace("bk", "http://b2b.ezdravie.sk/v4");

                // The path is relative to the document node, so Envelope must be the root element.
                // If any step is missing, node is null and the next line throws, which the caller
                // receives as an ArgumentException.
                XmlNode node = document.SelectSingleNode("SOAP-ENV:Envelope/SOAP-ENV:Body/bk:UlozPreskripcnyZaznam/bk:Vstup/bk:PreskripcnyZaznam", xnm);
                string toSigning = node.OuterXml.ToString();

                if (toSigning != null)
                {
                    EhealthCryptoController crypto = new EhealthCryptoController();
					string signedXmlDocument = crypto.SignXmlDocumentByHealthProfessional(toSigning);

                    XmlDocument document2 = new XmlDocument();
                    document2.LoadXml(signedXmlDocument);

                    XmlNamespaceManager xnm2 = new XmlNamespaceManager(document2.NameTable);
                    xnm2.AddNamespace("bs", "http://b2b.ezdravie.sk/v4");

                    // The signed output is searched anywhere for the v4 PreskripcnyZaznam element.
                    // Its children are what get copied back into the request.
                    XmlNode inner_node = document2.SelectSingleNode("//bs:PreskripcnyZaznam", xnm2);

                    //priradenie zaznamu do hlavného suboru
                    document.SelectSingleNode("SOAP-ENV:Envelope/SOAP-ENV:Body/bk:UlozPreskripcnyZaznam/bk:Vstup/bk:PreskripcnyZaznam", xnm).InnerXml = inner_node.InnerXml;

                    // With PreserveWhitespace on, Save writes the nodes as they are instead of
                    // indenting them. Re-indenting after signing would change the text inside the
                    // signed content.
                    document.PreserveWhitespace = true;
                    //zapisanie do súboru s požiadavkou
                    document.Save(Presense.hPath);

                    //zapisanie do súboru s odpoveďou a kontrolou signu
                    document.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Presense.hPath));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

		//podpis preskripčného záznamu v5
		public void PodpisV5Predpis()
		{
			try
			{
				Console.WriteLine("Podpis preskripčného záznamu.");

				XmlDocument document = new XmlDocument();
				document.PreserveWhitespace = false;
				document.Load(Presense.hPath);

				// V5 matches the element by local name only, so it is found under any prefix or
				// namespace and at any depth.
				XmlNode node = document.SelectSingleNode(string.Format("//*[local-name()='{0}']",
					"PreskripcnyZaznam"));

				// When no element matches, the method saves nothing, prints nothing and does not
				// throw.
				if (node != null)
				{
					var signedXmlDocument = new EhealthCryptoController().SignXmlDocumentByHealthProfessional(node.OuterXml);
					XmlDocument xmldoc = new XmlDocument();
					xmldoc.LoadXml(signedXmlDocument);
					// The signed root's children replace the element's content, as in the private
					// helper.
					node.InnerXml = xmldoc.DocumentElement.InnerXml;

					document.PreserveWhitespace = true;
					//zapisanie do súboru s požiadavkou
					document.Save(Presense.hPath);

					//zapisanie do súboru s odpoveďou a kontrolou signu
					document.Save(Program.Response);

					Console.WriteLine(Path.GetFileName(Presense.hPath));
				}
			}
			catch (Exception ex)
			{
				throw new ArgumentException(ex.Message);
			}
		}

		//podpis storna preskripčného záznamu v4
		public void PodpisV4Storno()
        {
            try
            {
                Console.WriteLine("Podpis storna preskripčného záznamu.");

                XmlDocument document = new XmlDocument();
                document.PreserveWhitespace = false;
                document.Load(Presense.hPath);

                XmlNamespaceManager xnm = new XmlNamespaceManager(document.NameTable);
                xnm.AddNamespace("SOAP-ENV", "http://schemas.xmlsoap.org/soap/envelope/");
                xnm.AddNamespace("bk", "http://b2b.ezdravie.sk/v4");

                // Same flow as PodpisV4Predpis, but for UdajeStornoPZS inside
                // StornujPreskripcnyZaznam. A missing element again ends as an ArgumentException.
                XmlNode node = document.SelectSingleNode("SOAP-ENV:Envelope/SOAP-ENV:Body/bk:StornujPreskripcnyZaznam/bk:Vstup/bk:UdajeStornoPZS", xnm);
                string toSigning = node.OuterXml.ToString();

                if (toSigning != null)
                {
                    EhealthCryptoController crypto = new EhealthCryptoController();
					string signedXmlDocument = crypto.SignXmlDocumentByHealthProfessional(toSigning);

                    XmlDocument document2 = new XmlDocument();
                    document2.LoadXml(signedXmlDocument);

                    XmlNamespaceManager xnm2 = new XmlNamespaceManager(document2.NameTable);
                    xnm2.AddNamespace("bs", "http://b2b.ezdravie.sk/v4");

                    // The cancellation data is taken from the signed output by v4 namespace at any
                    // depth.
                    XmlNode inner_node = document2.SelectSingleNode("//bs:UdajeStornoPZS", xnm2);

                    //priradenie zaznamu do hlavného suboru
                    document.SelectSingleNode("SOAP-ENV:Envelope/SOAP-ENV:Body/bk:StornujPreskripcnyZaznam/bk:Vstup/bk:UdajeStornoPZS", xnm).InnerXml = inner_node.InnerXml;

                    document.PreserveWhitespace = true;
                    //zapisanie do súboru s požiadavkou
                    document.Save(Presense.hPath);

                    //zapisanie do súboru s odpoveďou a kontrolou signu
                    document.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Presense.hPath));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

		//podpis storna preskripčného záznamu v5
		public void PodpisV5Storno()
		{
			try
			{
				Console.WriteLine("Podpis storna preskripčného záznamu.");

				XmlDocument document = new XmlDocument();
				document.PreserveWhitespace = false;
				document.Load(Presense.hPath);

				// The cancellation data is matched by local name only. If nothing matches, no file
				// is written.
				XmlNode node = document.SelectSingleNode(string.Format("//*[local-name()='{0}']",
					"UdajeStornoPZS"));

				if (node != null)
				{
					var signedXmlDocument = new EhealthCryptoController().SignXmlDocumentByHealthProfessional(node.OuterXml);
					XmlDocument xmldoc = new XmlDocument();
					xmldoc.LoadXml(signedXmlDocument);
					node.InnerXml = xmldoc.DocumentElement.InnerXml;

					document.PreserveWhitespace = true;
					//zapisanie do súboru s požiadavkou
					document.Save(Presense.hPath);

					//zapisanie do súboru s odpoveďou a kontrolou signu
					document.Save(Program.Response);

					Console.WriteLine(Path.GetFileName(Presense.hPath));
				}
			}
			catch (Exception ex)
			{
				throw new ArgumentException(ex.Message);
			}
		}

		//podpis zneplatnenia preskripčného záznamu v4
		public void PodpisV4Zneplat()
        {
            try
            {
                Console.WriteLine("Podpis zneplatnenia preskripčného záznamu.");

                XmlDocument document = new XmlDocument();
                document.PreserveWhitespace = false;
                document.Load(Presense.hPath);

                XmlNamespaceManager xnm = new XmlNamespaceManager(document.NameTable);
                xnm.AddNamespace("SOAP-ENV", "http://schemas.xmlsoap.org/soap/envelope/");
                xnm.AddNamespace("bk", "http://b2b.ezdravie.sk/v4");

                // Same flow as PodpisV4Predpis, but for UdajePreZneplatnenie inside
                // ZneplatniPreskripcnyZaznam.
                XmlNode node = document.SelectSingleNode("SOAP-ENV:Envelope/SOAP-ENV:Body/bk:ZneplatniPreskripcnyZaznam/bk:Vstup/bk:UdajePreZneplatnenie", xnm);
                string toSigning = node.OuterXml.ToString();

                if (toSigning != null)
                {
                    EhealthCryptoController crypto = new EhealthCryptoController();
					string signedXmlDocument = crypto.SignXmlDocumentByHealthProfessional(toSigning);

                    XmlDocument document2 = new XmlDocument();
                    document2.LoadXml(signedXmlDocument);

                    XmlNamespaceManager xnm2 = new XmlNamespaceManager(document2.NameTable);
                    xnm2.AddNamespace("bs", "http://b2b.ezdravie.sk/v4");

                    // The invalidation data is taken from the signed output by v4 namespace at any
                    // depth.
                    XmlNode inner_node = document2.SelectSingleNode("//bs:UdajePreZneplatnenie", xnm2);

                    //priradenie zaznamu do hlavného suboru
                    document.SelectSingleNode("SOAP-ENV:Envelope/SOAP-ENV:Body/bk:ZneplatniPreskripcnyZaznam/bk:Vstup/bk:UdajePreZneplatnenie", xnm).InnerXml = inner_node.InnerXml;

                    document.PreserveWhitespace = true;
                    //zapisanie do súboru s požiadavkou
                    document.Save(Presense.hPath);

                    //zapisanie do súboru s odpoveďou a kontrolou signu
                    document.Save(Program.Response);
                    Console.WriteLine(Path.GetFileName(Presense.hPath));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

		//podpis zneplatnenia preskripčného záznamu v5
		public void PodpisV5Zneplat()
		{
			try
			{
				Console.WriteLine("Podpis zneplatnenia preskripčného záznamu.");

				XmlDocument document = new XmlDocument();
				document.PreserveWhitespace = false;
				document.Load(Presense.hPath);

				// The invalidation data is matched by local name only. If nothing matches, no file
				// is written.
				XmlNode node = document.SelectSingleNode(string.Format("//*[local-name()='{0}']",
					"UdajePreZneplatnenie"));

				if (node != null)
				{
					var signedXmlDocument = new EhealthCryptoController().SignXmlDocumentByHealthProfessional(node.OuterXml);
					XmlDocument xmldoc = new XmlDocument();
					xmldoc.LoadXml(signedXmlDocument);
					node.InnerXml = xmldoc.DocumentElement.InnerXml;

					document.PreserveWhitespace = true;
					//zapisanie do súboru s požiadavkou
					document.Save(Presense.hPath);

					//zapisanie do súboru s odpoveďou a kontrolou signu
					document.Save(Program.Response);

					Console.WriteLine(Path.GetFileName(Presense.hPath));
				}
			}
			catch (Exception ex)
			{
				throw new ArgumentException(ex.Message);
			}
		}

    }
}
