using System;
using System.Collections.Concurrent;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Serialization;
using static System.Math;

/// <summary>
/// Returns whether the named volume is ready; the name is passed as given.
/// </summary>
public interface IVolumeProbe
{
    bool IsVolumeReady(String volumeName);
}
