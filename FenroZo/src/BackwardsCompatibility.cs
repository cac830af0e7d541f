#region

using Newtonsoft.Json;

#endregion
