using System;
using System.Net;

namespace CyreTo.JCamNet
{
	/// <summary>
	/// Provide a list of cable id numbers connected to a controller
	/// </summary>
	public delegate IProfileProvider[] Connector(IPAddress baseIp, params Int16[] CableIds);
}
