using System;
using System.Web;

/// <summary>
/// Created by FunciotnClass and MyDataPage as a field; no member of it is called.
/// </summary>
public class GetIPAddress
{
}
