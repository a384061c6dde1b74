#region Using directives

using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

#endregion

namespace STEGUI
{
	/// <summary>
	/// Summary description for ServiceTypeElicitorGUI.
	/// </summary>
	public class ServiceTypeElicitorGUI : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblXMLInfo;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.TextBox txtLog;
		private System.Windows.Forms.Button btnPrev;
		private System.Windows.Forms.Button btnNext;
		private System.Windows.Forms.Panel pnlControls;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtQuestion;
		private System.Windows.Forms.LinkLabel llAddMore;

		public System.Xml.XmlDocument xmlContent = new XmlDocument();
        //questionsAnswered is really the # of questions (grouped as one) that
        //are already answered with or without user intervention, including
        //initial answers in the XML doc
		public int questionsAnswered = 0;
		public int curQuestion = 0;
		public int aGroupCount = 0;
		
		//this should be updated after the loadXML call
        //aka: number of questions to go through = questions - questionOffset
		public int totalNumberOfQuestions = 0;

		public string status = "Not started";

		private int placementBottom = 0;

		private string srcFilename = "";
		private System.ComponentModel.Container components = null;

		//offset in xml doc to artifical questions
        //such as: service, vendor name
        //aka: the number of non-question nodes
        //that precede the first question node
		private int questionOffset = 0;

		//stores allowable enumerated values for certain types of answers,
        //eg., for vendor name, there might be multiple, allowable, sensible things
        //to say
		private System.Collections.Hashtable answerType = new Hashtable();

		private bool curQuestionAnswered = false;

		public ServiceTypeElicitorGUI()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.txtLog = new System.Windows.Forms.TextBox();
            this.lblXMLInfo = new System.Windows.Forms.Label();
            this.btnPrev = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.pnlControls = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtQuestion = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtLog
            // 
            this.txtLog.Location = new System.Drawing.Point(8, 400);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.Size = new System.Drawing.Size(312, 72);
            this.txtLog.TabIndex = 0;
            this.txtLog.Text = "";
            // 
            // lblXMLInfo
            // 
            this.lblXMLInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblXMLInfo.Location = new System.Drawing.Point(96, 352);
            this.lblXMLInfo.Name = "lblXMLInfo";
            this.lblXMLInfo.Size = new System.Drawing.Size(136, 23);
            this.lblXMLInfo.TabIndex = 1;
            this.lblXMLInfo.Text = "Question 1 of 20";
            this.lblXMLInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnPrev
            // 
            this.btnPrev.Location = new System.Drawing.Point(8, 336);
            this.btnPrev.Name = "btnPrev";
            this.btnPrev.Size = new System.Drawing.Size(75, 56);
            this.btnPrev.TabIndex = 2;
            this.btnPrev.Text = "< Previous";
            this.btnPrev.Click += new System.EventHandler(this.btnPrev_Click);
            // 
            // btnNext
            // 
            this.btnNext.Location = new System.Drawing.Point(245, 336);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 56);
            this.btnNext.TabIndex = 3;
            this.btnNext.Text = "Next >";
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(216, 480);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(144, 23);
            this.btnClose.TabIndex = 6;
            this.btnClose.Text = "Save and Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // pnlControls
            // 
            this.pnlControls.AutoScroll = true;
            this.pnlControls.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlControls.Location = new System.Drawing.Point(328, 16);
            this.pnlControls.Name = "pnlControls";
            this.pnlControls.Size = new System.Drawing.Size(240, 456);
            this.pnlControls.TabIndex = 10;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 0);
            this.label1.Name = "label1";
            this.label1.TabIndex = 11;
            this.label1.Text = "Question:";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(328, 0);
            this.label2.Name = "label2";
            this.label2.TabIndex = 12;
            this.label2.Text = "Answer:";
            // 
            // txtQuestion
            // 
            this.txtQuestion.BackColor = System.Drawing.SystemColors.ControlLight;
            this.txtQuestion.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtQuestion.Font = new System.Drawing.Font("Verdana", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.txtQuestion.Location = new System.Drawing.Point(8, 16);
            this.txtQuestion.Multiline = true;
            this.txtQuestion.Name = "txtQuestion";
            this.txtQuestion.ReadOnly = true;
            this.txtQuestion.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtQuestion.Size = new System.Drawing.Size(312, 312);
            this.txtQuestion.TabIndex = 13;
            this.txtQuestion.Text = "txtQuestion";
            // 
            // ServiceTypeElicitorGUI
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(578, 506);
            this.ControlBox = false;
            this.Controls.Add(this.txtQuestion);
            this.Controls.Add(this.pnlControls);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnPrev);
            this.Controls.Add(this.lblXMLInfo);
            this.Controls.Add(this.txtLog);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ServiceTypeElicitorGUI";
            this.Text = "Service Type Elicitor GUI";
            this.Load += new System.EventHandler(this.ServiceTypeElicitorGUI_Load);
            this.ResumeLayout(false);

        }
		#endregion

		private void ServiceTypeElicitorGUI_Load(object sender, System.EventArgs e)
		{
			btnPrev.Enabled = false;
			txtLog.AppendText("Interface loaded." + Environment.NewLine);
		}		

		public void load (string filename)
		{
			// Throws if the file is missing or is not well-formed XML; status and srcFilename are
			// only set after a successful load.
			xmlContent.Load(filename);
			txtLog.AppendText("XML loaded from file system." + Environment.NewLine);
			status = "Running";
			srcFilename = filename;
			initQs();
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			//
			// save away the currently set answer first, if one is set...
			//
			saveCurrentAnswer();
			// An empty srcFilename means the document came in through memory; the caller keeps the
			// updated XmlDocument and nothing is written to disk.
			if (srcFilename != "")
			{
				xmlContent.Save (srcFilename);
				this.Close();
			}
			else
				this.Close (); //so debugger can pick up the updated xmlContent :-0
			// Runs after Close, so callers reading status see "Completed" only once this handler
			// returns.
			status = "Completed";
		}

		public void load (System.Xml.XmlDocument content)
		{
			xmlContent = content;
			txtLog.AppendText("XML passed on through memory." + Environment.NewLine);
			srcFilename = "";
			initQs();
		}

		public void show () 
		{
			// Blocks until the form closes; callers must not already be running a message loop on
			// this thread.
			Application.Run (this);
		}

		public static void noQuestions()
		{
			MessageBox.Show ("No questions at this time");
		}

		public void initQs ()
		{
            //offset early questions (group counters)
            bool symphonyQuestsFound = false;
            foreach (System.Xml.XmlNode child in xmlContent.DocumentElement.ChildNodes)
			{
                if (symphonyQuestsFound == false)
                    symphonyQuestsFound = child.Name == "q";
                if (symphonyQuestsFound == false)
                {
                    // Each leading child needs an "id" attribute. Only these four ids get their
                    // enumerated values stored for the list boxes in addControl.
                    if (child.Attributes ["id"].Value == "nonleafService" ||
                        child.Attributes ["id"].Value == "leafService" ||
                        child.Attributes ["id"].Value == "itemName" ||
                        child.Attributes ["id"].Value == "vendorName"
                        )
                    {
                        //load answers for this guy for later.
                        ArrayList allowables = new ArrayList();
			            foreach (System.Xml.XmlElement thisAns in child.ChildNodes)
			            {
				            if (thisAns.Name == "enumeration")
				            {
					            allowables.Add (thisAns.Attributes ["value"].Value);
				            }
			            }
			            // Hashtable.Add throws ArgumentException if two leading children share one
			            // of these ids.
			            answerType.Add (child.Attributes ["id"].Value, allowables);
                    }
                    questionOffset++;
                }
                else
                {
                    // Only the first "a" child decides whether the question counts as answered; a
                    // question with none (an availability question) counts as unanswered.
                    if (child.SelectNodes ("a").Count > 0 && child.SelectNodes ("a")[0].InnerText != "")
                        questionsAnswered++;
                }
			}

			// Example: 25 children, 3 of them leading, gives 22 questions.
			totalNumberOfQuestions = xmlContent.DocumentElement.ChildNodes.Count - questionOffset;

			//offsets now process.

			loadQuestion (0);

			if (curQuestion + 1 == totalNumberOfQuestions)
			{
				btnNext.Enabled = false;
			}
		}

		/// <summary>
		/// questionNum is zero-indexed
		/// </summary>
		public void loadQuestion (int questionNum)
		{
			curQuestion = questionNum;
			System.Xml.XmlNode thisQuestion =
				xmlContent.DocumentElement.ChildNodes.Item (curQuestion + questionOffset);

			// An index past the last child ends up here. Setting curQuestion to -1 makes
			// saveCurrentAnswer do nothing.
			if (thisQuestion == null)
			{
				totalNumberOfQuestions = 0;
				curQuestion = -1;
				txtQuestion.Text = "No questions!";
				return;
			}
			else
			{
				txtQuestion.Text = thisQuestion.SelectNodes ("questionText")[0].InnerText;
			}

			System.Xml.XmlAttribute att = thisQuestion.Attributes ["aGroupCount"];
			// aGroupCount is how many leading "a" nodes form one repeatable group; 0 means the
			// group cannot be repeated.
			aGroupCount = att != null ? (int.Parse (att.Value)) : 0;

			pnlControls.Controls.Clear ();

			if (aGroupCount > 0)
			{
				llAddMore = new LinkLabel ();
				llAddMore.Text = "Add More ...";
				llAddMore.LinkClicked += new LinkLabelLinkClickedEventHandler (llAddMore_LinkClicked);
				// The link is added before any answer control, so it takes panel index 0.
				// saveCurrentAnswer depends on this order.
				pnlControls.Controls.Add (llAddMore);
			}
			
			placementBottom = 0;
			
            System.Xml.XmlNodeList aGroup = thisQuestion.SelectNodes ("a");
			foreach (System.Xml.XmlNode thisAnswerNode in aGroup)
			{
				addControl (thisAnswerNode);
			}
			
			if (aGroupCount > 0)
			{
				// The link is placed only after all answer controls, because the final
				// placementBottom is known only then.
				llAddMore.Location = new Point (100, placementBottom);
				placementBottom += llAddMore.Height;
			}

			lblXMLInfo.Text = "Question " + (curQuestion + 1) + " of " + totalNumberOfQuestions;
		}

		/// <summary>
		/// Adds a label and then the answer control(s) for one "a" node, in a fixed order.
		/// saveCurrentAnswer walks the panel by the same order, so keep the two in step.
		/// </summary>
		private void addControl (System.Xml.XmlNode thisAnswerNode)
		{
			//
			// set up the initial values
			//
            System.Xml.XmlAttribute ansTypeAtt =
			    thisAnswerNode.Attributes ["answerTypeRef"];
            // A node with no answerTypeRef is treated as "custom", which expects an inline
            // answerType child.
            string answerType = ansTypeAtt == null ?
				"custom" : ansTypeAtt.Value;

			Label lblAnsControl = new Label ();
            System.Xml.XmlAttribute labelAtt =
				thisAnswerNode.Attributes ["label"];
            if (labelAtt != null)
				lblAnsControl.Text = labelAtt.Value;
			else
				lblAnsControl.Text = answerType;

			lblAnsControl.Location = new Point (0, placementBottom);
			pnlControls.Controls.Add (lblAnsControl);

			switch (answerType)
			{
				case "nonleafService":
				case "leafService":
				case "itemName":
				
				{
					ListBox lstAnswer = new ListBox();
					lstAnswer.Location = new Point (100, placementBottom);
					pnlControls.Controls.Add (lstAnswer);

					//
					// prepare for next control
					//
					populateListItemAnswer (lstAnswer, thisAnswerNode.InnerText,
                        (ArrayList) this.answerType [answerType]);
					placementBottom += lstAnswer.Height;
				} break;
				case "vendorName":
				{
					ListBox lstAnswer = new ListBox();
					lstAnswer.Location = new Point (100, placementBottom);
					pnlControls.Controls.Add (lstAnswer);

					//
					// prepare for next control
					//
					populateListItemAnswer (lstAnswer, thisAnswerNode.InnerText,
						(ArrayList) this.answerType [answerType]);
					placementBottom += lstAnswer.Height;

					// The custom entry is added after populateListItemAnswer, so it is always the
					// last item.
					lstAnswer.Items.Add ("[[[Custom]]]");

					TextBox txtVendor = new TextBox();
					txtVendor.Location = new Point (100, placementBottom);
					placementBottom += txtVendor.Height;
					pnlControls.Controls.Add (txtVendor);
					// A stored text that matched no enumerated value was added after them by
					// populateListItemAnswer; it is shown as a custom vendor instead.
					if (thisAnswerNode.InnerText != "" &&
						lstAnswer.SelectedIndex > ((ArrayList) this.answerType [answerType]).Count)
					{
						//custom for sure
						txtVendor.Text = thisAnswerNode.InnerText;
						lstAnswer.Items.RemoveAt (lstAnswer.SelectedIndex);
						lstAnswer.SelectedIndex = lstAnswer.Items.Count - 1;
					}
				} break;
				case "cost":
				case "freetext":
				{
					TextBox txtAns = new TextBox();
					txtAns.Location = new Point (100, placementBottom);
					placementBottom += txtAns.Height;
					pnlControls.Controls.Add (txtAns);
					
					if (thisAnswerNode.InnerText != "")
					{
						// Cost is stored in hundredths. For example, a stored 1234 is shown as
						// 12.34; a cost that is no number, such as "absent", is shown as it is.
						double cost;
						txtAns.Text = answerType=="cost" && double.TryParse (thisAnswerNode.InnerText, out cost) ? String.Format ("{0}", (cost / 100)) : thisAnswerNode.InnerText;
					}
				} break;
				case "fixedItem":
				{
					//no wait-- there is no text box associated with this guy,
					//so remove the old one; then display the new text as a
					//label;
					lblAnsControl.Visible = false; //there is no label considering
					// this case

                    placementBottom += 5;
					Label lblFixedItem = new Label();
                    lblFixedItem.Location = new Point (0, placementBottom);
					lblFixedItem.Width = 300;
					lblFixedItem.Height = 18; //don't know how to calculate text height
                    placementBottom += lblFixedItem.Height;
					pnlControls.Controls.Add (lblFixedItem);

					if (thisAnswerNode.InnerText != "")
					{
						lblFixedItem.Text = thisAnswerNode.InnerText;
					}
				} break;
				case "custom":
				{
					ComboBox cboCustom = new ComboBox();
					cboCustom.Location = new Point (100, placementBottom);
					pnlControls.Controls.Add (cboCustom);

					ArrayList allowables = new ArrayList();
					foreach (System.Xml.XmlElement thisAns in
						thisAnswerNode.SelectNodes ("answerType")[0].ChildNodes)
					{
                        if (thisAns.Name == "enumeration")
						{
							allowables.Add (thisAns.Attributes ["value"].Value);
						}
					}

					// Child 0 is the answerType element. A second child, when present, holds the
					// user's answer text.
					string curAns = thisAnswerNode.ChildNodes.Count == 1 ? "" :
						thisAnswerNode.LastChild.InnerText;
					populateListItemAnswerCombo (cboCustom, curAns,
						allowables);
					placementBottom += cboCustom.Height;
				} break;
				default:
				{
					MessageBox.Show ("An unsupport answerTypeRef is encountered and ignored");
				} break;
			}
		}

		private void llAddMore_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			//make room for the new controls
			placementBottom -= llAddMore.Height;

			System.Xml.XmlNode thisQuestion =
				xmlContent.DocumentElement.ChildNodes.Item (curQuestion + questionOffset);

			//copy original a_[n] so we can have extras
			System.Xml.XmlNodeList aGroup = thisQuestion.SelectNodes ("a");
			int curNode = 0;
			foreach (System.Xml.XmlNode thisAnswerNode in aGroup)
			{
				// Only the first aGroupCount "a" nodes are copied, so one click adds one group.
				// Example: with aGroupCount 2 and four "a" nodes, nodes 1 and 2 are cloned.
				if (curNode == aGroupCount)
					break;
				System.Xml.XmlNode cloned = thisAnswerNode.Clone();
				thisQuestion.AppendChild (cloned);
				// The controls are built from the original node, so the new fields start with the
				// original's current text.
				addControl (thisAnswerNode);
				curNode++;
			}

			llAddMore.Top = placementBottom;
			placementBottom += llAddMore.Height;
		}

		/// <summary>
		/// Item 0 is always "Unanswered" and is selected when curAns is empty. A non-empty curAns
		/// that matches nothing is added last and selected. If several entries equal curAns, the
		/// last one is selected.
		/// </summary>
		private void populateListItemAnswer (ListBox lstAnswer, string curAns, ArrayList answers)
		{
			//if this is a weird answer that isn't in our list, just add it in
			// now.

			lstAnswer.Items.Clear();
			lstAnswer.Items.Add ("Unanswered");
			lstAnswer.SelectedIndex = 0;
			int curIndex = 0;
			foreach (string thisService in answers)
			{
				curIndex++;
				lstAnswer.Items.Add (thisService);
				if (thisService == curAns)
				{
					lstAnswer.SelectedIndex = curIndex;
				}
			}
			if (curAns != "" && lstAnswer.SelectedIndex == 0)
				lstAnswer.SelectedIndex = lstAnswer.Items.Add (curAns);
		}

		/// <summary>
		/// Same rules as populateListItemAnswer, for a ComboBox.
		/// </summary>
		private void populateListItemAnswerCombo (ComboBox lstAnswer, string curAns, ArrayList answers)
		{
			//if this is a weird answer that isn't in our list, just add it in
			// now.

			lstAnswer.Items.Clear();
			lstAnswer.Items.Add ("Unanswered");
			lstAnswer.SelectedIndex = 0;
			int curIndex = 0;
			foreach (string thisService in answers)
			{
				curIndex++;
				lstAnswer.Items.Add (thisService);
				if (thisService == curAns)
				{
					lstAnswer.SelectedIndex = curIndex;
				}
			}
			if (curAns != "" && lstAnswer.SelectedIndex == 0)
				lstAnswer.SelectedIndex = lstAnswer.Items.Add (curAns);
		}

		private void saveCurrentAnswer ()
		{
			if (curQuestion == -1)
				return;

			System.Xml.XmlNode thisQuestion =
				xmlContent.DocumentElement.ChildNodes.Item (curQuestion + questionOffset);
			
			//xsd schema guarantees that this does not change the structure of
			//the xml doc
			int controlIndex = 0; //account for label.
			foreach (System.Xml.XmlNode thisAnswerNode in
				thisQuestion.SelectNodes ("a"))
			{
				//
				// set up the initial values
				//
				System.Xml.XmlAttribute ansTypeAtt =
					thisAnswerNode.Attributes ["answerTypeRef"];
				string answerType = ansTypeAtt == null ?
					"custom" : ansTypeAtt.Value;

				if (aGroupCount > 0 && controlIndex == 0)
					++controlIndex; //label control for Add More...; so skip;
				++controlIndex;

				switch (answerType)
				{
					case "nonleafService":
					case "leafService":
					case "itemName":
					{
						ListBox lstAnswer =
							(ListBox) pnlControls.Controls [controlIndex];
						thisAnswerNode.InnerText = 
							lstAnswer.SelectedIndex == 0 ? "" : //either unanswered
						                               // or label
							   lstAnswer.SelectedItem.ToString();
					} break;
					case "vendorName":
					{
						ListBox lstAnswer =
							(ListBox) pnlControls.Controls [controlIndex];
						// An enumerated vendor is stored as chosen; with Unanswered or the custom
						// entry (the last) the text box gives the vendor, if filled.
						thisAnswerNode.InnerText = 
							lstAnswer.SelectedIndex == 0 || //either unanswered
							lstAnswer.SelectedIndex == lstAnswer.Items.Count - 1 ? "" : // or custom
							lstAnswer.SelectedItem.ToString();

						TextBox txtVendor =
							(TextBox) pnlControls.Controls [++controlIndex];
						if (txtVendor.Text != "" && thisAnswerNode.InnerText == "")
						{
							thisAnswerNode.InnerText = txtVendor.Text;
						}
					} break;
					case "cost":
					{
						TextBox txtAnswer =
							(TextBox) pnlControls.Controls [controlIndex];

						string strCost =
							txtAnswer.Text;
						try
						{
							if (strCost == "")
							{
								thisAnswerNode.InnerText = "";
							}
							else
							{
							    double dCost = 
							        Math.Round(double.Parse (strCost) * 100);
							    if (dCost < 0)
							    {
							    		MessageBox.Show ("Negative cost is not allowed. It is converted to positive.");
							    		dCost = -dCost;
							    }
							    	thisAnswerNode.InnerText =
									String.Format ("{0}", dCost, 0);
							}
						}
						catch (Exception)
						{
							// The node keeps its previous value when parsing fails.
							MessageBox.Show ("Could not convert the value of cost. The change was ignored.");
						}
					} break;
					case "freetext":
					{
						TextBox txtAnswer = (TextBox)
							pnlControls.Controls [controlIndex];
						thisAnswerNode.InnerText = 
							txtAnswer.Text;
					} break;
					case "fixedItem":
					{
						//nothing to save in this case
					} break;
					case "custom":
					{
						ComboBox lstAnswer =
							(ComboBox) pnlControls.Controls [controlIndex];

                        //first alter the xml node
						string userInput =
							lstAnswer.SelectedIndex == -1 ||
							lstAnswer.SelectedIndex == 0 ? "" :
						//either unanswered or label
							lstAnswer.SelectedItem.ToString();
                        if (userInput == "")
                        {
                            //in this case, remove the child node that stores
                            //user's answer
                            if (thisAnswerNode.ChildNodes.Count == 2)
                                thisAnswerNode.RemoveChild (thisAnswerNode.ChildNodes [1]);
                        }
                        else
                        {
                            //in this case, update it or create it
                            if (thisAnswerNode.ChildNodes.Count == 2) //update
                                thisAnswerNode.ChildNodes [1].InnerText =
                                    userInput;
                            else //new
                            {
							    //where xmlns == document namespace
							    System.Xml.XmlNode userAnswer =
								    xmlContent.CreateTextNode (userInput);
							    // Keeps the answer text as child 1, after the answerType element,
							    // which is where addControl reads it.
							    thisAnswerNode.InsertAfter (userAnswer,
								    thisAnswerNode.ChildNodes [0]);
                            }
                        }
					} break;
					default:
					{
						// An unsupported answer type has only its label on the panel.
						controlIndex--;
					} break;
				}
				// Steps past the control just read, so the next pass lands on the next label and
				// then its control.
				controlIndex++;
			}
		}

		/// <summary>
		/// Drops newlines, turns each tag into one space, and folds runs of spaces into one.
		/// Example: "&lt;b&gt;a&lt;/b&gt;  b" gives "a b".
		/// </summary>
		private string cleanTags (string input)
		{
			StringBuilder sb = new StringBuilder ();
			bool tagFound = false;
			char lastCharNonTag = ' ';
			for (int i = 0; i < input.Length; i++)
			{
				if (input [i] == '\n')
				{
					continue;
				}
				else if (input [i] == '<')
				{
					tagFound = true;
				}
				else if (input [i] == '>')
				{
					tagFound = false;
					continue;
				}

				if (tagFound == false)
				{
					if (input [i] != ' ' || lastCharNonTag != ' ')
					{
						sb.Append (input [i]);
						lastCharNonTag = input [i];
					}
				}

				if (tagFound == true && lastCharNonTag != ' ')
				{
					sb.Append (' ');
					lastCharNonTag = ' ';
				}
			}

			return sb.ToString ().Trim();
		}

		private void btnPrev_Click(object sender, System.EventArgs e)
		{
			saveCurrentAnswer ();
			// Prev is disabled on question 0, so curQuestion never goes below 0 here.
			loadQuestion (--curQuestion);
			btnNext.Enabled = true;
			if (curQuestion == 0)
			{
				btnPrev.Enabled = false;
			}
		}

		private void btnNext_Click(object sender, System.EventArgs e)
		{
			saveCurrentAnswer ();
			// Next is disabled on the last question, so this stays within the question count.
			loadQuestion (++curQuestion);
			btnPrev.Enabled = true;
			if (curQuestion + 1 == totalNumberOfQuestions)
			{
				btnNext.Enabled = false;
			}
		}


	}
}
