using ComputablePlfIfc;
using UncertainMathIfc;
using RemoteEngineMainIfc;
using Ch.Elca.Iiop.Idl;

namespace SpaceTime.DataModel 
{
}
