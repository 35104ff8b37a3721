#pragma warning disable CS0105 // using ディレクティブが同じ名前空間で 1 回サポートされました
#pragma warning disable CS0219 // 変数が割り当てられていますが、その値は使用されていません。
#pragma warning disable IDE0044 // 読み取り専用修飾子を追加する

global using System;
global using System.Runtime.CompilerServices;
global using System.Linq;
global using System.Collections;
global using System.Collections.Concurrent;
global using System.Collections.Generic;
global using System.Collections.ObjectModel;
global using System.Collections.Specialized;
global using System.ComponentModel;
global using System.Configuration;
global using System.Data;
global using Drawing = System.Drawing;
global using System.Diagnostics;
global using System.Diagnostics.CodeAnalysis;
global using System.IO;
global using System.IO.Hashing;
global using System.Reflection;
global using System.Runtime.InteropServices;
global using System.Security.Cryptography;
global using System.Text;
global using System.Text.Encodings.Web;
global using System.Text.Json;
global using System.Text.Json.Serialization;
global using System.Text.Json.Serialization.Metadata;
global using System.Text.RegularExpressions;
global using System.Threading;
global using System.Threading.Tasks;
global using System.Windows.Forms;
global using Microsoft.Win32;
global using NLog;
global using NLog.Config;
global using NLog.Targets;

#pragma warning restore CS0105 // using ディレクティブが同じ名前空間で 1 回サポートされました
#pragma warning restore CS0219 // 変数が割り当てられていますが、その値は使用されていません。
#pragma warning restore IDE0044 // 読み取り副修飾子を追加する
