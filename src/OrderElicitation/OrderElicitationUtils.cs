using System;
using System.Xml;
using STEGUI;

using SpaceTime.DataModel;

namespace OrderElicitation
{
    /**
     * Contains utility static methods the providing produce XML for
     * order elicitation.
     */
    public class OrderElicitationUtils
    {
        /**
         * If non-null, this is used to answer questions instead of
         * a human user.
         */
        public static QuestionAnswerer questionAnswerer = null;

        /// <summary>
        /// Built once and reused across recursive and repeated runs, so the elicitors keep their
        /// state between rounds.
        /// </summary>
        private static OrderElicitor coll = null;

        /***
         * Runs a vendor elicitor on the provided SpaceTime argument.
         * If called recursively, it will make us of an optional
         * question answerer.  Will continue asking questions until its
         * interlocutor no longer wishes to continue.
         */
        public static void runVendorElicitor(SpaceTimeDataAdapterImpl dAdapt, String outputFile)
        {
            // Each setting is looked up by reflection and only overrides the default when
            // Parameters has a property with that exact name and type.
            bool doServiceTypeQuestions = true, doVendorQuestions = true;
            int vendorQuestionCount = 50;
            var parameters = dAdapt.GetParameters();
            Type paramClass = typeof(Parameters);

            var doVendorProp = paramClass.GetProperty("vendorElicitor", typeof(bool));
            if (doVendorProp != null)
                doVendorQuestions = (bool)doVendorProp.GetValue(parameters, null);
            var doServiceProp = paramClass.GetProperty("serviceTypeElicitor", typeof(bool));
            if (doServiceProp != null)
                doServiceTypeQuestions = (bool)doServiceProp.GetValue(parameters, null);

            var numVendorQuestionsProp = paramClass.GetProperty("numVendorQuestions", typeof(int));
            if (numVendorQuestionsProp != null)
                vendorQuestionCount = (int)numVendorQuestionsProp.GetValue(parameters, null);

            var maxListProp = paramClass.GetProperty("maxList", typeof(int));
            if (maxListProp != null)
                VendorElicitor.maxItemListLength = (int)maxListProp.GetValue(parameters, null);

            // An answerer is set up from the file only when none was installed and the variable is
            // non-empty. It then stays installed for later calls.
            if (questionAnswerer == null)
            {
                /* If we have an environment variable telling us to use the 
                 * Woalc file, do so using a complete answerer. */
                var woalcFile = Environment.GetEnvironmentVariable("STE_WARGAME_FILE");
                if (woalcFile != null && !woalcFile.Equals(""))
                {
                    VendorsInfo vi = new OrderElicitation.XmlAdapter.Vendors(woalcFile, null);
                    questionAnswerer = new CompleteAnswerer(vi);
                }
            }

            // Important: force early behavior until we know we should stop
            if (questionAnswerer != null) questionAnswerer.Answered = false;

            if (coll == null)
            {
                var vendorElicitor = new VendorElicitor();
                var serviceTypeElicitor = new ServiceTypeElicitor();
                var elicitorArray = new OrderElicitor[] { vendorElicitor, serviceTypeElicitor };
                coll = new ElicitationCollator(elicitorArray);
            }

            var source = new OrderElicitation.DataModelAdapter.VendorsManagerAdapter(dAdapt);
            var document = coll.getQuestions(source, vendorQuestionCount);

            /* Check if we're done; end recursion if so. */
            if(questionAnswerer != null)
            {
                if (!questionAnswerer.Answered) 
                {
                    // Either we're done with QuestionAnswerer, or this is
                    // the initial call. A suppressed GUI shows no message either.
                    if (!questionAnswerer.suppressGUI)
                        ServiceTypeElicitorGUI.noQuestions();
                }
                else
                {
                    // Saves this round under the first unused two-digit suffix, for example
                    // outputFile + "00", then "01". The vendors.ord copy uses the same suffix and
                    // throws if that target already exists.
                    int backupNumber = 0;
                    for (bool done = false; !done; backupNumber++)
                    {
                        var backupNumberString = string.Format("{0,2:000}", backupNumber);
                        var backupOutputFile = outputFile + backupNumberString;
                        if (!System.IO.File.Exists(backupOutputFile))
                        {
                            document.Save(backupOutputFile);
                            dAdapt.SaveBackup();
                            System.IO.File.Copy("../save/vendors.ord", "../temp/vendors-" + backupNumberString + ".ord");
                            done = true;
                        }
                    }
                }
            }

            /* Actually ask the questions and get answers. */
            if (document.DocumentElement.GetElementsByTagName("q").Count > 0)
            {
                // When the GUI is suppressed, the questions are expected to be answered while they
                // are generated, so the document already holds answers here.
                if (questionAnswerer != null && questionAnswerer.suppressGUI)
                {
                    /* do nothing; a non-GUI means of answering the question 
                     * is used */
                }
                else
                {
                    var gui = new STEGUI.ServiceTypeElicitorGUI();
                    document.Save(outputFile);
                    gui.load(document);
                    gui.show();
                }
            }
            else if (questionAnswerer == null || !questionAnswerer.suppressGUI)
            {
                STEGUI.ServiceTypeElicitorGUI.noQuestions();
            }

            // Saved again after the GUI returns so the file holds the answers that are interpreted
            // next.
            document.Save(outputFile);
            /* Interpret answers */
            coll.interpretAnswers(document, source);

            /* If the questionAnswerer is null, we must stop here, because 
               the user has answered all questions. */
            if (questionAnswerer != null && questionAnswerer.suppressGUI)
            {
                /* if we answered any questions, try some more; the last
                 * round sends the done notification */
                if (questionAnswerer.Answered)
                {
                    runVendorElicitor(dAdapt, outputFile);
                    return;
                }
                else
                {
                    /* done */
                    dAdapt.NotifyVendorElicitorDone(outputFile);
                    return;
                }
            }

            dAdapt.NotifyVendorElicitorDone(outputFile);
        }


        /**
         * This method writes questions to a file.
         */
        public static void writeQuestionFile(OrderElicitor oe, VendorsInfo vi, String filename)
        {
            // Always asks for at most 50 questions, whatever the run parameters say.
            var document = oe.getQuestions(vi, 50);

            var outfile = new XmlTextWriter(filename, System.Text.Encoding.UTF8);
            outfile.Formatting = Formatting.Indented;
            document.Save(outfile);
            outfile.Close();
        }

        /**
         * An empty qanda document.  A document always contains a single element
         * called qanda that contains answer type, q, and result children.
         */
        public static XmlDocument initialDocument()
        {
            // The "nonleafService" type gets the extra SOMETIMES value after YES, NO and UNKNOWN.
            // "leafService" allows only the first three.
            var doc = new XmlDocument();

            var qandaElement = doc.CreateElement("qanda");
            doc.AppendChild(qandaElement);

            foreach (string idName in new string[] { "nonleafService", "leafService" })
            {
                var answerTypeElement = doc.CreateElement("answerType");
                answerTypeElement.SetAttribute("id", idName);
                answerTypeElement.SetAttribute("base", "string");

                foreach (string enumVal in new string[] { "YES", "NO", "UNKNOWN" })
                {
                    var enumElement = doc.CreateElement("enumeration");
                    enumElement.SetAttribute("value", enumVal);
                    answerTypeElement.AppendChild(enumElement);
                }

                if (idName.Equals("nonleafService"))
                {
                    foreach (string enumVal in new string[] { "SOMETIMES" })
                    {
                        var enumElement = doc.CreateElement("enumeration");
                        enumElement.SetAttribute("value", enumVal);
                        answerTypeElement.AppendChild(enumElement);
                    }
                }

                doc.DocumentElement.AppendChild(answerTypeElement);
            }

            var freetextATElement = doc.CreateElement("answerType");
            freetextATElement.SetAttribute("id", "freetext");
            freetextATElement.SetAttribute("base", "string");
            doc.DocumentElement.AppendChild(freetextATElement);

            // Cost answers must be integers of at least 0.
            var costATElement = doc.CreateElement("answerType");
            costATElement.SetAttribute("id", "cost");
            costATElement.SetAttribute("base", "integer");

            var costMinElement = doc.CreateElement("minInclusive");
            costMinElement.SetAttribute("value", "0");
            costATElement.AppendChild(costMinElement);

            doc.DocumentElement.AppendChild(costATElement);

            return doc;
        }


        /**
         * Creates a question element with a child question text element.
         * This text element is normally void of content.
         */
        public static XmlElement initialQuestionElement(XmlDocument doc)
        {
            var qElement = doc.CreateElement("q");
            var qtElement = doc.CreateElement("questionText");
            qElement.AppendChild(qtElement);
            return qElement;
        }

        /// <summary>
        /// Skips leading whitespace or text nodes to reach the first element. A q with no element
        /// child throws NullReferenceException.
        /// </summary>
        public static XmlElement getQuestionText(XmlElement q)
        {
            var result = q.FirstChild;
            while (result.NodeType != XmlNodeType.Element) result = result.NextSibling;
            return (XmlElement)result;
        }

        /// <summary>
        /// The first answer is the first element after the question text. A question without one
        /// throws NullReferenceException.
        /// </summary>
        public static XmlElement getFirstAnswer(XmlElement q)
        {
            var qText = getQuestionText(q);
            var result = qText.NextSibling;

            while (result.NodeType != XmlNodeType.Element) result = result.NextSibling;

            return (XmlElement)result;
        }

        /**
         * Add the content of a vendor display to the questionText element 
         * qText, which is presumably created from initialQuestionElement.
         */
        public static void appendVendorDisplay(VendorInfo vendor, XmlElement qText, XmlDocument doc)
        {
            qText.AppendChild(generateVendorIdSpan(vendor, doc));
            qText.AppendChild(generateVendorLabelSpan(vendor, doc));
        }

        public static void appendItemDisplay(ResourceItemInfo item, XmlElement qText, XmlDocument doc)
        {
            qText.AppendChild(generateItemIdSpan(item, doc));
            qText.AppendChild(generateItemNameSpan(item, doc));
        }

        public static void appendServiceDisplay(String serviceName, XmlElement qText, XmlDocument doc)
        {
            qText.AppendChild(createSpan(serviceName,
                    ServiceTypeElicitor.SERVICE_CLASS, doc));
        }

        /***
         * Generates a span containing the item's id.  Should
         * be attached to an item display.
         */
        public static XmlElement generateItemIdSpan(ResourceItemInfo item, XmlDocument doc)
        {
            var result = doc.CreateElement("span");
            result.SetAttribute("class", "item_id");
            result.SetAttribute("value", item.Id);
            return result;
        }

        /***
         * Generates a span containing the item's name.  Should
         * be attached to an item display.
         */
        public static XmlElement generateItemNameSpan(ResourceItemInfo item, XmlDocument doc)
        {
            var result = doc.CreateElement("span");
            result.SetAttribute("class", "item_name");
            result.AppendChild(doc.CreateTextNode(item.Name));
            return result;
        }

        /*** 
         * Generates a span containing the vendors id.  Should
         * be attached to a vendor display.
         */
        public static XmlElement generateVendorIdSpan(VendorInfo v, XmlDocument doc)
        {
            var result = doc.CreateElement("span");
            result.SetAttribute("class", "vendor_id");
            result.SetAttribute("value", v.Id);
            return result;
        }

        /***
         * Generates a span containing the vendors label.  Should
         * be attached to a vendor display.
         */
        public static XmlElement generateVendorLabelSpan(VendorInfo v, XmlDocument doc)
        {
            var result = doc.CreateElement("span");
            result.SetAttribute("class", "vendor_label");
            result.AppendChild(doc.CreateTextNode(v.Label));
            return result;
        }

        /**
         * Creates an XML span node of the form <span class="label">val</span>
         */
        public static XmlElement createSpan(String val, String label, XmlDocument doc)
        {
            var result = doc.CreateElement("span");
            result.SetAttribute("class", label);
            result.AppendChild(doc.CreateTextNode(val));
            return result;
        }

        /// <summary>
        /// The newline and bullet are plain text nodes, so they appear literally in the question
        /// text.
        /// </summary>
        public static void appendNewLine(XmlElement el)
        {
            el.AppendChild(el.OwnerDocument.CreateTextNode("\r\n"));
        }

        public static void appendBullet(XmlElement el)
        {
            el.AppendChild(el.OwnerDocument.CreateTextNode("-- "));
        }
    }
}
