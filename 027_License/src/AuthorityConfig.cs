/*
 * Plain serializable settings that say whether the license comes from a remote host, with the host
 * and port held as strings that start empty.
 */
using System;
using System.Xml.Serialization;

namespace License;

[Serializable]
public class AuthorityConfig
{
    public AuthorityConfig()
    {
        IsRemoteLicense = false;
        RemoteHost = string.Empty;
        RemotePort = string.Empty;
    }

    public bool IsRemoteLicense { get; set; }

    public string RemoteHost { get; set; }

    public string RemotePort { get; set; }
}
