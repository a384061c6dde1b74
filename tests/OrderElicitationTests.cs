/*
 * Tests vendor order elicitation end to end. A collator of a vendor elicitor and a service-type
 * elicitor writes question files. Questions are answered from a wargame file, and answers are
 * interpreted into the vendors manager. The tests also cover vendor file parsing, question
 * ranking, and the ServiceTypeElicitorGUI window, whose private handlers are driven by reflection.
 * The answerer field, environment variables, current directory and thread culture are
 * process-wide, so every test that changes them restores them in finally, and the collection
 * attribute keeps these tests from running in parallel with others that change the directory.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using OrderElicitation;
using OrderElicitation.DataModelAdapter;
using Vendors = OrderElicitation.XmlAdapter.Vendors;
using SpaceTime.DataModel;
using SpaceTime.DataModel.VendorOrders;
using STEGUI;
using Xunit;

namespace SpaceTime.Tests
{
	[Collection("CurrentDirectory")]
	public class OrderElicitationTests
	{
		/// <summary>
		/// The shipped database folder in the repository, only read here; tests that write first
		/// make a copy with WorldFolder.Copy.
		/// </summary>
		static readonly string Db = WorldFolder.Repository + "/world/db/";

		static OrderElicitor Collator()
		{
			// The collator combines the vendor and service-type elicitors in this order.
			return new ElicitationCollator(new OrderElicitor[] { new VendorElicitor(), new ServiceTypeElicitor() });
		}

		/// <summary>
		/// Finds the first question whose text contains the phrase and joins its answers, skipping
		/// fixedItem ones, each followed by ';'. An empty answer adds just ';', so ";;" means two
		/// empty answers. The phrase goes into the XPath unquoted, so it must not contain an
		/// apostrophe.
		/// </summary>
		static string Answers(XmlDocument d, string question)
		{
			XmlNode q = d.SelectSingleNode("//q[contains(questionText, '" + question + "')]");
			string result = "";
			foreach (XmlNode a in q.SelectNodes("a[@answerTypeRef!='fixedItem']"))
				result += a.InnerText.Trim() + ";";
			return result;
		}

		[Fact]
		public void FirstQuestionsFromTheShippedPairAreAnsweredFromTheWargameFile()
		{
			string q0 = Path.GetTempFileName();
			// With an answerer set, writeQuestionFile fills in answers from the wargame file; the
			// field is static, so it is cleared in finally.
			OrderElicitationUtils.questionAnswerer = new OptimalAnswerer(new Vendors(Db + "wargame.xml", null));
			try
			{
				OrderElicitationUtils.writeQuestionFile(Collator(), new Vendors(Db + "vendorsAndItems.xml", Db + "functions.xml"), q0);
			}
			finally
			{
				OrderElicitationUtils.questionAnswerer = null;
			}
			XmlDocument d = new XmlDocument();
			d.Load(q0);
			Assert.Equal("1500;", Answers(d, "Box lunch regular from"));
			// This question has twelve non-fixed answer slots, and only the vendor name and cost
			// are filled.
			Assert.Equal(";;;;Eastside Caterers;550;;;;;;;", Answers(d, "Drinks pastry regular"));
			Assert.Equal(";", Answers(d, "not yet in the system"));
			Assert.Equal(";;", Answers(d, "offers at least one of the products"));
			// absent marks an item the vendor does not offer, next to one item priced at 3500.
			Assert.Equal("absent;absent;3500;absent;", Answers(d, "the items below from Campus Security"));
		}

		[Fact]
		public void RoundsAnsweredFromTheWargameFileFillTheVendorsManager()
		{
			string world = WorldFolder.Copy();
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(world);
			string cwd = Environment.CurrentDirectory;
			// These variables make runVendorElicitor answer from the copied wargame file without
			// showing a window.
			Environment.SetEnvironmentVariable("STE_WARGAME_FILE", world + "/db/wargame.xml");
			Environment.SetEnvironmentVariable("STE_WARGAME_NOGUI", "yes");
			try
			{
				// The elicitor writes its files relative to the current directory, so they land in
				// the copy's temp folder, where vendors-001.ord is checked afterwards.
				Environment.CurrentDirectory = world + "/temp";
				OrderElicitationUtils.runVendorElicitor(da, "vendorQuestions.xml");
			}
			finally
			{
				Environment.CurrentDirectory = cwd;
				Environment.SetEnvironmentVariable("STE_WARGAME_FILE", null);
				Environment.SetEnvironmentVariable("STE_WARGAME_NOGUI", null);
				// Cleared here as in the first test, so no answerer carries into other tests.
				OrderElicitationUtils.questionAnswerer = null;
			}
			VendorsManagerImpl vm = (VendorsManagerImpl)da.GetVendorsManager();
			Vendor eastside = vm.GetVendorByStrippedName("Eastside Caterers");
			Assert.Equal("1700", eastside.GetItemCost("smallBuffetLunchRegular"));
			Assert.Equal("550", eastside.GetItemCost("drinksPastryRegular"));
			Assert.Equal("absent", eastside.GetItemCost("uniformed"));
			Assert.Equal(ServiceSupport.Yes, vm.ItemsHierarchy.supportsService("foodItem", "catering"));
			Assert.Equal(ServiceSupport.No, vm.ItemsHierarchy.supportsService("foodItem", "av"));
			Assert.True(File.Exists(world + "/temp/vendors-001.ord"));
			// The adapter records the question file name it was given.
			Assert.Equal("vendorQuestions.xml", da.VendorElicitorOutput);
		}

		[Fact]
		public void AnswersSetCostsAddVendorsAndServiceSupport()
		{
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(WorldFolder.Copy());
			XmlDocument d = new XmlDocument();
			// Answers pair with the item spans in order: an empty cost after a priced item reads
			// as absent, while an empty name and cost on the new-vendor question leave that item
			// unknown. The free-text answer on the missing-vendors question adds a vendor, and YES
			// on guard/av adds both guard kinds to av.
			d.LoadXml("<qanda>" +
				"<q><questionText>Find out whether<span class='vendor_id' value='av1'/> offers<span class='item_id' value='receptionRegular'/></questionText></q>" +
				"<q><questionText>Price from<span class='vendor_id' value='security'/><span class='item_id' value='computerProjector'/><span class='item_id' value='wirelessMic'/></questionText>" +
				"<a answerTypeRef='fixedItem'/><a answerTypeRef='cost'>900</a><a answerTypeRef='fixedItem'/><a answerTypeRef='cost'/></q>" +
				"<q><questionText>New vendor for<span class='item_id' value='smallBuffetLunchRegular'/><span class='item_id' value='receptionRegular'/></questionText>" +
				"<a answerTypeRef='fixedItem'/><a answerTypeRef='freetext'>Fresh Foods</a><a answerTypeRef='cost'>1500</a>" +
				"<a answerTypeRef='fixedItem'/><a answerTypeRef='freetext'/><a answerTypeRef='cost'/></q>" +
				"<q><questionText>Missing vendors?</questionText><a answerTypeRef='freetext'>Night Watch</a></q>" +
				"<q><questionText>Does <span class='item_type'>guard</span> support <span class='service'>av</span>?</questionText>" +
				"<a answerTypeRef='nonleafService'>YES</a></q></qanda>");
			Collator().interpretAnswers(d, new VendorsManagerAdapter(da));
			VendorsManager vm = da.GetVendorsManager();
			Assert.Equal("900", vm.GetCost("security", "computerProjector"));
			Assert.Equal("absent", vm.GetCost("security", "wirelessMic"));
			Vendor fresh = vm.GetVendorByStrippedName("Fresh Foods");
			Assert.Equal("1500", fresh.GetItemCost("smallBuffetLunchRegular"));
			Assert.Equal("unknown", fresh.GetItemCost("receptionRegular"));
			Assert.NotNull(vm.GetVendorByStrippedName("Night Watch"));
			Assert.Contains("uniformed", vm.GetItemsForService("av"));
			Assert.Contains("plainClothes", vm.GetItemsForService("av"));
			// an answer on service support alone is backed up too
			da.BackupRequired = false;
			new VendorsManagerAdapter(da).supportsService("guard", "catering", YesNoMaybeSometimesUnknown.No);
			Assert.True(da.BackupRequired);
		}

		[Fact]
		public void VendorsFileFunctionsReadUnderACommaCultureAndItemsNoVendorCarriesOfferNoService()
		{
			XmlDocument plf = new XmlDocument();
			plf.LoadXml("<plf><v1>0</v1><v2>0</v2><v1>2.5</v1><v2>0.75</v2></plf>");
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// de-DE uses a comma as the decimal separator, and the asserts still expect 2.5 and
			// 0.75 from the dotted text.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				CertainPlfInfo f = OrderElicitation.XmlAdapter.CertainPlf.parseXML(plf.DocumentElement);
				Assert.Equal(2.5, f.getX(1));
				Assert.Equal(0.75, f.getY(1));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
			string file = Path.GetTempFileName();
			// One vendor offers appleLaptop, which isa laptop and lists the av service.
			File.WriteAllText(file, "<vendorsAndItems><vendorsList><vendor><id>av1</id><label>AV</label><items>" +
				"<item><id>appleLaptop</id><cost>9000</cost></item></items></vendor></vendorsList><itemsList>" +
				"<item isa='laptop'><id>appleLaptop</id><label>Apple laptop</label><services><service>av</service></services></item>" +
				"</itemsList></vendorsAndItems>");
			Vendors vendors = new Vendors(file, null);
			// Sometimes, because a laptop item that a vendor carries supports av.
			Assert.Equal(YesNoMaybeSometimesUnknown.Sometimes, vendors.supportsService("laptop", "av"));
			// No vendor carries a pcLaptop, so the answer is No.
			Assert.Equal(YesNoMaybeSometimesUnknown.No, vendors.supportsService("pcLaptop", "av"));
		}

		[Fact]
		public void QuestionsAboutABundleAreRankedByThePriceOfTheItems()
		{
			string world = WorldFolder.Copy();
			// Adds a hospitality function for Plenary1 with score and cost plfs, so hospitality
			// questions are generated and scored.
			WorldFolder.Edit(world + "/save/resourceFn.ord", "</functions>", "<function><eventID>Plenary1</eventID><service>hospitality</service>" +
				"<scorePlf><plf><v1>0</v1><v2>0</v2><v1>2</v1><v2>10</v2></plf></scorePlf>" +
				"<costPlf><plf><v1>0</v1><v2>0</v2><v1>2</v1><v2>9000</v2></plf></costPlf></function></functions>");
			XmlDocument d = new ServiceTypeElicitor().getQuestions(new VendorsManagerAdapter(WorldFolder.Load(world)), 50);
			// Reads the score attribute of the question on the given item type and the hospitality
			// service.
			Func<string, double> score = type => double.Parse(((XmlElement)d.SelectSingleNode("//q[questionText/span[@class='item_type']='" +
				type + "' and questionText/span[@class='service']='hospitality']")).GetAttribute("score"));
			// Food items cost from 6 dollars, guards from 30.
			Assert.True(score("foodItem") > score("guard"));
		}

		/// <summary>
		/// Reads a private instance field by reflection; Click below invokes a private handler with
		/// a null sender and empty args, as a button press would.
		/// </summary>
		static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		static void Click(object o, string handler)
		{
			o.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { null, EventArgs.Empty });
		}

		[Fact]
		public void QuestionWindowWalksTheQuestionsAndSavesTheAnswersToTheFile()
		{
			string file = Path.GetTempFileName();
			// The first question has no answers, the second pairs a fixed item with name and cost,
			// and the third is a YES/NO choice.
			File.WriteAllText(file, "<qanda><answerType id='nonleafService'><enumeration value='YES'/><enumeration value='NO'/></answerType>" +
				"<q><questionText>Find out whether av1 offers a reception.</questionText></q>" +
				"<q><questionText>New vendor?</questionText><a answerTypeRef='fixedItem'>Mic</a><a answerTypeRef='freetext'/><a answerTypeRef='cost'/></q>" +
				"<q><questionText>Does guard support av?</questionText><a answerTypeRef='nonleafService'/></q></qanda>");
			ServiceTypeElicitorGUI gui = new ServiceTypeElicitorGUI();
			gui.load(file);
			Panel answers = (Panel)Field(gui, "pnlControls");
			// The first question has no answers, so the panel starts with no controls.
			Assert.Empty(answers.Controls);
			// Next moves to the new-vendor question, where index 3 holds the name box and index 5
			// the cost box.
			Click(gui, "btnNext_Click");
			answers.Controls[3].Text = "Acme AV";
			answers.Controls[5].Text = "12.5";
			Click(gui, "btnNext_Click");
			((ListBox)answers.Controls[1]).SelectedIndex = 1;
			// Close writes the answers back into the loaded file.
			Click(gui, "btnClose_Click");
			XmlDocument d = new XmlDocument();
			d.Load(file);
			// The 12.5 typed in is saved as 1250, and 12 is saved as 1200 in the next test.
			Assert.Equal("Acme AV;1250;", Answers(d, "New vendor"));
			Assert.Equal("YES;", Answers(d, "guard"));
		}

		[Fact]
		public void QuestionWindowKeepsStoredAnswersOffTheListAndSavesTheChosenVendor()
		{
			XmlDocument d = new XmlDocument();
			d.LoadXml("<qanda><answerType id='nonleafService'><enumeration value='YES'/><enumeration value='NO'/></answerType>" +
				"<answerType id='vendorName'><enumeration value='Acme'/><enumeration value='Eastside Caterers'/></answerType>" +
				"<q><questionText>Does guard support av?</questionText><a answerTypeRef='nonleafService'>UNKNOWN</a>" +
				"<a><answerType><enumeration value='1'/><enumeration value='2'/></answerType>3</a></q>" +
				"<q><questionText>Vendor?</questionText><a answerTypeRef='vendorName'>Night Watch</a><a answerTypeRef='vendorName'/></q>" +
				"<q><questionText>Rated vendor?</questionText><a answerTypeRef='rating'/><a answerTypeRef='freetext'/><a answerTypeRef='cost'/></q></qanda>");
			ServiceTypeElicitorGUI gui = new ServiceTypeElicitorGUI();
			// Loaded from a document, so answers are written back into d itself.
			gui.load(d);
			Panel answers = (Panel)Field(gui, "pnlControls");
			Click(gui, "btnNext_Click");
			// The stored name, which is not among the enumerated vendors, stays as text instead of
			// joining the list.
			Assert.Equal("Night Watch", answers.Controls[2].Text);
			((ListBox)answers.Controls[1]).SelectedIndex = 1;
			ListBox second = (ListBox)answers.Controls[4];
			// Picks the second vendor list's last entry.
			second.SelectedIndex = second.Items.Count - 1;
			// The window's note on the unsupported answer type is closed as it opens.
			System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();
			closer.Interval = 200;
			// OpenForms is copied into a list first, because closing forms changes that collection
			// while it is being enumerated.
			closer.Tick += delegate
			{
				foreach (Form f in new System.Collections.ArrayList(Application.OpenForms))
					if (f != gui) f.Close();
			};
			closer.Start();
			try
			{
				// The note blocks inside this call; the timer ticks on the same message loop and
				// closes it.
				Click(gui, "btnNext_Click");
			}
			finally
			{
				closer.Stop();
			}
			answers.Controls[2].Text = "Night Watch";
			answers.Controls[4].Text = "12";
			Click(gui, "btnClose_Click");
			// The untouched first question keeps UNKNOWN even though the value is not among
			// YES/NO, and its inline enumeration answer keeps 3.
			Assert.Equal("UNKNOWN", d.SelectSingleNode("//q[1]/a[1]").InnerText);
			Assert.Equal("3", d.SelectSingleNode("//q[1]/a[2]").LastChild.InnerText);
			Assert.Equal("Acme;;", Answers(d, "Vendor?"));
			// The rating stays empty, the name is kept, and 12 becomes 1200.
			Assert.Equal(";Night Watch;1200;", Answers(d, "Rated vendor?"));
		}

		[Fact]
		public void QuestionWindowShowsACostThatIsNoNumberAsItIs()
		{
			XmlDocument d = new XmlDocument();
			d.LoadXml("<qanda><q><questionText>Cost?</questionText><a answerTypeRef='cost'>absent</a></q></qanda>");
			ServiceTypeElicitorGUI gui = new ServiceTypeElicitorGUI();
			gui.load(d);
			// A cost that is not a number appears in the cost box as it was stored.
			Assert.Equal("absent", ((Panel)Field(gui, "pnlControls")).Controls[1].Text);
		}
	}
}
