using System;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Threading;
using Ch.Elca.Iiop;
using SpaceTime.DataModel;

namespace SpaceTimeMain
{
  /// <summary>
  /// The data model server: loads the world folder given as argument (its backed-up state in save/
  /// when there is one) and publishes it for the other programs at
  /// iiop://localhost:8087/SpaceTimeDataModel until the process is stopped.
  /// </summary>
  class SpaceTimeDataModel
  {
    [STAThread]
    static void Main(string[] args)
    {
      string state = args[0] + "/save/worldstate.stp";
      if (!File.Exists(state))
        state = args[0] + "/db/worldstate.stp";
      SpaceTimeDataAdapterImpl dAdapt = SpaceTimeDataAdapterImpl.Load(state, args[0]);
      ChannelServices.RegisterChannel(new IiopChannel(8087), false);
      RemotingServices.Marshal(dAdapt, "SpaceTimeDataModel");
      RemotingServices.Marshal((MarshalByRefObject)dAdapt.RoomRequestor, "RoomRequestor");
      Console.WriteLine("SpaceTimeDataModel: " + args[0] + " published at iiop://localhost:8087/SpaceTimeDataModel");
      Thread.Sleep(Timeout.Infinite);
    }
  }
}
