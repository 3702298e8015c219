using VndBE100;
using StdPlatBS100;
using System.Xml.Serialization;
using ErpBS100;


namespace EVTEVIO
{
  public partial class BSFormato: ITTEBS100.ITTEBSTransB2BXml
  {
  }
}
