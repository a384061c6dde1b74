/*
 * Holds configuration as string name/value pairs read from a text file under the working path, and
 * exposes them as typed properties. Each property calls GetParameter on every read and parses the
 * string at that moment, so a SetParameter value takes effect on the next read.
 * roomPropSignificances is the exception: it is parsed once and then cached. A missing key is
 * logged to standard error and yields null, which the parsing getters then reject. The object can
 * be used remotely through MarshalByRefObject, and its lease never expires.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections;
using Ch.Elca.Iiop.Idl;

namespace SpaceTime.DataModel {
  public class ParametersImpl : MarshalByRefObject, Parameters, IIdlEntity {

    // Remote objects have 'infinite' lifetime.
    public override object InitializeLifetimeService() {
	return null;
    }

    /// <summary>
    /// Maps a parameter name to its raw string value. ReadFromFile and SetParameter fill it.
    /// </summary>
    private Hashtable _parameters;
    /// <summary>
    /// Cache for roomPropSignificances. Once built, it is not rebuilt, even if the parameter later
    /// changes through SetParameter.
    /// </summary>
    private DMHashTable roomPropertySignificances = null;

    /// <summary>
    /// A missing key makes GetParameter return null, and Parse then throws ArgumentNullException.
    /// Malformed text throws FormatException. double.Parse reads a dot as the decimal separator,
    /// whatever the current culture.
    /// </summary>
    public double movingPenaltyValue {
      get {return double.Parse(GetParameter("movingPenalty"), CultureInfo.InvariantCulture);
  }
    }

    public bool debugModeOn {
      get {
	// bool.Parse accepts "True" or "False" in any letter case, with surrounding whitespace
	// allowed. A missing key throws ArgumentNullException.
	return bool.Parse(GetParameter("debugMode"));
      }
    }

    public bool standAloneModeOn {
      get {
	return bool.Parse(GetParameter("standAloneMode"));
      }
    }

    /// <summary>
    /// The only typed property with a setter. It stores value.ToString(), "True" or "False", which
    /// the getter's bool.Parse reads back.
    /// </summary>
    public bool trainingMode {
      get {
	return bool.Parse(GetParameter("trainMode"));
      }
      set {
	SetParameter("trainMode", value.ToString());
      }
    }

    public bool conditionalAllocate {
      get {return bool.Parse(GetParameter("conditionalAllocations")); }
    }

    public bool heuristicElicit {
      get {return bool.Parse(GetParameter("heuristicElicitor")); }
    }

    public bool searchElicit {
      get {return bool.Parse(GetParameter("searchElicitor")); }
    }

    public double minSearchUtil {
      get { return double.Parse(GetParameter("minSearchUtility"), CultureInfo.InvariantCulture);  }
    }

    public double highSearchUtil {
      get { return double.Parse(GetParameter("highSearchUtility"), CultureInfo.InvariantCulture); }
    }

    public int fastQuestEvalNum {
      // int.Parse is called without a culture, so it uses the current culture, unlike the double
      // getters, which use the invariant culture.
      get { return int.Parse(GetParameter("fastQuestionEvalNum")); }
    }

    public double fastImpTime {
      get { return double.Parse(GetParameter("fastImproveTime"), CultureInfo.InvariantCulture); }
    }

    public double fastQuestEvalTime {
      get { return double.Parse(GetParameter("fastQuestionEvalTime"), CultureInfo.InvariantCulture); }
    }
    
    public double fastUtilRatio {
      get { return double.Parse(GetParameter("fastUtilityRatio"), CultureInfo.InvariantCulture); }
    }

    public int batchQuestEvalNum {
      get { return int.Parse(GetParameter("batchQuestionEvalNum")); }
    }

    public double batchImpTime {
      get { return double.Parse(GetParameter("batchImproveTime"), CultureInfo.InvariantCulture); }
    }

    public double batchQuestEvalTime {
      get { return double.Parse(GetParameter("batchQuestionEvalTime"), CultureInfo.InvariantCulture); }
    }
    
    public double batchUtilRatio {
      get { return double.Parse(GetParameter("batchUtilityRatio"), CultureInfo.InvariantCulture); }
    }

    public bool auxElicit {
      get {return bool.Parse(GetParameter("auxiliaryElicitor")); }
    }

    public double minHeuristicUtil {
      get { return double.Parse(GetParameter("minHeuristicUtility"), CultureInfo.InvariantCulture); }
    }

    public int noQuestions {
      get {return int.Parse(GetParameter("numQuestions")); }
    }

    public bool askHiddenQuestions {
      get { return bool.Parse(GetParameter("hiddenQuestions")); }
    }

    public double accEventScore {
      get {return double.Parse(GetParameter("acceptableEventScore"), CultureInfo.InvariantCulture); }
    }

    public int noAlternativeSchedules {
      get {return int.Parse(GetParameter("numAlternativeSchedules")); }
    }

    public double optTime {
      get {return double.Parse(GetParameter("optTime"), CultureInfo.InvariantCulture); }
    }

    public int optSteps {
      get {return int.Parse(GetParameter("optSteps")); }
    }

    public double maximumScoreLoss {
      get {return double.Parse(GetParameter("maxScoreLoss"), CultureInfo.InvariantCulture); }
    }

    public double maximalEventLoss {
      get {return double.Parse(GetParameter("eventLoss"), CultureInfo.InvariantCulture); }
    }

    public double minimalEventImprovement {
      get { return double.Parse(GetParameter("minEventImprovement"), CultureInfo.InvariantCulture); }
    }

    public int startTimeGran {
      get { return int.Parse(GetParameter("startGranularity")); }
    }

    public int durationGran {
      get { return int.Parse(GetParameter("durationGranularity")); }
    }

    public int curScheduleWeight {
      get { return int.Parse(GetParameter("currentScheduleWeight")); }
    }

    public double partialOptTime {
      get { return double.Parse(GetParameter("partialOptimizeTime"), CultureInfo.InvariantCulture); }
    }

    public DMHashTable roomPropSignificances {
      get {
        // Built on first read. A missing parameter gives an empty table, after GetParameter has
        // logged an error.
        if (roomPropertySignificances == null) {
	  string propList = GetParameter("roomPropertySignificances");
	  if (propList != null) 
	    roomPropertySignificances = buildHashtable(propList.Split(','));
	  else
	    roomPropertySignificances = new DMHashTableImpl();
	}
	return roomPropertySignificances;
      }
    }

    public string defaultRules {
      // String getters like this one pass a missing key through as null instead of throwing.
      get { return GetParameter("defaultRules"); }
    }

    public int inheritedPriorityVal {
      get { return int.Parse(GetParameter("inheritedPriority")); }
    }

    public int frictTime {
      get { return int.Parse(GetParameter("frictionTime")); }
    }

    public double maximalPrefLoss {
      get { return double.Parse(GetParameter("maxPrefLoss"), CultureInfo.InvariantCulture); }
    }

    public double maximalStartLoss {
      get { return double.Parse(GetParameter("maxStartLoss"), CultureInfo.InvariantCulture); }
    }

    public double minUnlockGains {
      get { return double.Parse(GetParameter("minUnlockGain"), CultureInfo.InvariantCulture); }
    }

    public double minimumEventGain {
      get { return double.Parse(GetParameter("minEventGain"), CultureInfo.InvariantCulture); }
    }

    public int minScore {
      get {return int.Parse(GetParameter("minScore")); }
    }

    public bool defaultLearner {
      get { return bool.Parse(GetParameter("defaultLearner")); }
    }

    public double fracAbsentValues {
      get { return double.Parse(GetParameter("fracAbsentValues"), CultureInfo.InvariantCulture); }
    }

    public double fracPresentValues {
      get { return double.Parse(GetParameter("fracPresentValues"), CultureInfo.InvariantCulture); }
    }

    public bool vendorOptimizer {
      get { return bool.Parse(GetParameter("vendorOptimizer")); }
    }

    public int resourceFuncGranularity {
      get { return int.Parse(GetParameter("resourceFuncGranularity")); }
    }

    public int defaultRuleGranularity {
      get { return int.Parse(GetParameter("defaultRuleGranularity")); }
    }

    public bool trainServices {
      get { return bool.Parse(GetParameter("trainServices")); }
    }

    public bool testServices {
      get { return bool.Parse(GetParameter("testServices")); }
    }
   
    public int learnedPudGranularity {
      get { return int.Parse(GetParameter("learnedPudGranularity")); }
    }

    public string vendorUrl {
      get { return GetParameter("vendorUrl"); }
    }

    public int roomCostPriority {
      get { return int.Parse(GetParameter("roomCostPriority")); }
    }

    public bool roomCostElicitor {
      get { return bool.Parse(GetParameter("roomCostElicitor")); }
    }

    public int maxPriority {
      get {return int.Parse(GetParameter("maxPriority")); }
    }

    public string baChangesPath {
      get { return GetParameter("baChangesPath"); }
    }

    public bool vendorElicitor {
      get { return bool.Parse(GetParameter("vendorElicitor")); }
    }

    public int maxSentenceList {
      get { return int.Parse(GetParameter("maxSentenceList")); }
    }

    public bool weightScaling {
      get { return bool.Parse(GetParameter("weightScaling")); }
    }

    public string cmRadar {
      get { return GetParameter("cmRadar"); }
    }

    public double minExpectedGain {
      get { return double.Parse(GetParameter("minExpectedGain"), CultureInfo.InvariantCulture); }
    }

    public int numRoomRequests {
      get { return int.Parse(GetParameter("numRoomRequests")); }
    }

    public double serviceScore {
      get { return double.Parse(GetParameter("serviceScore"), CultureInfo.InvariantCulture); }
    }

    public int backupFreq {
      get { return int.Parse(GetParameter("backupFreq")); }
    }

    public int backupDelay {
      get { return int.Parse(GetParameter("backupDelay")); }
    }

    public double weightInheritedValues {
      get { return double.Parse(GetParameter("weightInheritedValues"), CultureInfo.InvariantCulture); }
    }

    public int learnedHistoGranularity {
      get { return int.Parse(GetParameter("learnedHistoGranularity")); }
    }

    public bool auxiliaryLearner {
      get { return bool.Parse(GetParameter("auxiliaryLearner")); }
    }

    public bool serviceTypeElicitor {
      get { return bool.Parse(GetParameter("serviceTypeElicitor")); }
    }

    public bool cmRadarCheck {
      get { return bool.Parse(GetParameter("cmRadarCheck")); }
    }

    public string autoOrdering {
      get { return GetParameter("autoOrdering"); }
    }

    public int maxList {
      get { return int.Parse(GetParameter("maxList")); }
    }


    /// <summary>
    /// With read false the table starts empty, to be filled later through SetParameter or
    /// ReadFromFile.
    /// </summary>
    public ParametersImpl(bool read, string workingPath) {
      _parameters = new Hashtable();
      if(read)
	LoadFromWorkingPath(workingPath);
    }

    public ParametersImpl(string workingPath) {
      _parameters = new Hashtable();
      LoadFromWorkingPath(workingPath);
    }

    private void LoadFromWorkingPath(string workingPath) {
      // A missing file is only logged. The table stays empty, so the parsing getters fail when
      // they are read.
      if (File.Exists(workingPath + "/db/params.txt"))
	ReadFromFile(workingPath + "/db/params.txt");
      else
	Console.Error.WriteLine("Error: parameters file not found");
    }


    public string GetParameter(string name) {
      object val = _parameters[name];
      // A missing name and a name stored with a null value both end up here.
      if (val == null) {
	  Console.Error.WriteLine("Error: parameter " + name + " not found");
	  return null;
      } else
	return (string) val;
      
    }

    public void SetParameter(string name, string value) {
      // Overwrites any existing value. It does not reset the roomPropSignificances cache.
      _parameters[name] = value;
    }

    /// <summary>
    /// Expects alternating name and integer items. Names are lowercased and values go through
    /// int.Parse. An odd number of items makes strings[i+1] throw IndexOutOfRangeException.
    /// </summary>
    private DMHashTable buildHashtable(string[] strings) {
      DMHashTable hash = new DMHashTableImpl(strings.Length / 2);
      for (int i = 0; i < strings.Length; i+=2)
	hash.Add(strings[i].ToLower(), int.Parse(strings[i+1]));
      return hash;
    }


    public string ComposeTrainingString() {
      // Joins six parameters with single spaces. A missing one contributes an empty string,
      // because concatenating null gives "".
      return GetParameter("trainRoomProp") + " " + GetParameter("trainEventWeights") + " " +
	GetParameter("trainPrefWeights") + " " + GetParameter("trainUserWeights") + " " +
	GetParameter("trainPrefFunctions") + " " + GetParameter("trainEventProps");
    }

    public string ComposeTestingString() {
      return GetParameter("testRoomProps") + " " + GetParameter("testEventWeights") + " " +
	GetParameter("testPrefWeights") + " " + GetParameter("testUserWeights") + " " +
	GetParameter("testPrefFunctions") + " " + GetParameter("testEventProps");
   }

    public string ComposeInactiveString() {
      // Has the same six-slot shape as the training and testing strings, with each slot "False".
      return false.ToString() + " " + false.ToString() + " " + 
	false.ToString() + " " + false.ToString() + " " +
	false.ToString() + " " + false.ToString();
   }


    /// <summary>
    /// Adds to the existing table without clearing it, so calling it repeatedly merges files, and
    /// later values win.
    /// </summary>
    public void ReadFromFile(string filename) {
      try {
	StreamReader source = new StreamReader(filename);
	String total = source.ReadToEnd();
	source.Close();

	string next ="";
	// Splitting on '\n' alone still handles CRLF files, because Trim then removes the trailing
	// '\r'.
	string[] lines = total.Split('\n');
	int lineIndex = 0;
	// reading stops at the first empty line
	while (lineIndex < lines.Length && (next = lines[lineIndex].Trim()) != "" && next != null) {
	  // ignore comments
	  if (!next.StartsWith(";;")) {
	    // The name is everything before the first comma, untrimmed. The value is everything after
	    // it, so values may themselves contain commas. A line without a comma makes Substring
	    // throw, which fails the loading.
	    int comma = next.IndexOf(',');
	    string paramName = next.Substring(0, comma);
	    string value = next.Substring(comma+1);

	    // This also fires for a name that was loaded by an earlier ReadFromFile call or set
	    // through SetParameter.
	    if (_parameters[paramName] != null)
	      Console.WriteLine("WARNING! Parameter '" + paramName + "' is defined more than once, last value is used");

	    _parameters[paramName] = value;
	  }
	  lineIndex++;
	}
      }
      catch(Exception e) {
	// Errors are logged and passed on, so no partly loaded parameters are used.
	Console.Error.WriteLine("Error encountered while looking into " + filename);
	Console.Error.WriteLine(e.StackTrace);
	throw;
      }
    }
  }
}
