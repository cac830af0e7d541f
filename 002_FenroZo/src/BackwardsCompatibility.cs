#region

using Microsoft.Windows.Shell;
using Newtonsoft.Json;

#endregion
