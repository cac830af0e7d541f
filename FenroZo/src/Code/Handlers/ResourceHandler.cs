/*
 * Puts the application's runtime files on disk and keeps them identical to the copies the program
 * carries. Core only makes the AppData directory and an empty ini file. SetUp makes the OpenVPN
 * directories, then writes each driver, binary, helper executable, library and .ovpn config from
 * Content. Missing files are written. Existing ones are compared by MD5 and are deleted and
 * rewritten only when the hashes differ. When the installed executable is missing, or SetUp is
 * told to, SetUp also creates shortcuts and calls the driver and autorun routines.
 */
using System;
using System.Collections.Generic;
using FenroZo.Code.Helpers;
using System.Linq;
using System.Security.Cryptography;
using System.IO;

namespace FenroZo.Code.Handlers {
	static class ResourceHandler {
		public static void Core() {
			Log.Add(DataTypes.LogType.Trace, "ResourceHandler::Core()");
			// The directory is created before the ini file is checked. File.Create(...).Close()
			// then leaves an empty file and releases its handle at once.
			if (!Directory.Exists(Configuration.AppData)) {
				Directory.CreateDirectory(Configuration.AppData);
				Log.Add(DataTypes.LogType.Trace, "    !~Green~Add - {0}", Configuration.AppData);
			}
			if (!File.Exists(Configuration.IniFile)) {
				File.Create(Configuration.IniFile).Close();
				Log.Add(DataTypes.LogType.Trace, "    !~Green~Add - {0}", Configuration.IniFile);
			}
		}
		/// <summary>
		/// Setup set to true runs the shortcut, driver and autorun steps even when the copied
		/// executable already exists, but skips copying it. With the default false, those steps run
		/// only when that copy is missing.
		/// </summary>
		public static void SetUp(bool Setup = false) {
			Log.Add(DataTypes.LogType.Trace, "ResourceHandler::SetUp()");
			{
				// These directories are made first because every write below goes into one of
				// them.
				if (!Directory.Exists(Configuration.OpenVPNBinary)) {
					Directory.CreateDirectory(Configuration.OpenVPNBinary);
					Log.Add(DataTypes.LogType.Trace, "    !~Green~Add - {0}", Configuration.OpenVPNBinary);
				}
				if (!Directory.Exists(Configuration.OpenVPNDriver)) {
					Directory.CreateDirectory(Configuration.OpenVPNDriver);
					Log.Add(DataTypes.LogType.Trace, "    !~Green~Add - {0}", Configuration.OpenVPNDriver);
				}
				if (!Directory.Exists(Configuration.OpenVPNConfig)) {
					Directory.CreateDirectory(Configuration.OpenVPNConfig);
					Log.Add(DataTypes.LogType.Trace, "    !~Green~Add - {0}", Configuration.OpenVPNConfig);
				}
				if (!Directory.Exists(Configuration.OpenVPNConfigDynamic)) {
					Directory.CreateDirectory(Configuration.OpenVPNConfigDynamic);
					Log.Add(DataTypes.LogType.Trace, "    !~Green~Add - {0}", Configuration.OpenVPNConfigDynamic);
				}
				// Each key picks an embedded resource and each value names the file. The resource
				// key gets "_32" on an x32 machine and "_64" otherwise, so a key "tap" on a 64-bit
				// machine reads "tap_64".
				foreach (KeyValuePair<string, string> Item in Configuration.Drivers) {
					// The buffer is read before the existence check because both branches write or
					// hash it.
					byte[] Buffer = Content.Get<byte[]>(Item.Key + "_" + (Configuration.MachineType == DataTypes.MachineType.x32 ? "32" : "64"));
					if (!File.Exists(Configuration.OpenVPNDriver + "\\" + Item.Value)) {
						Log.Add(DataTypes.LogType.Trace, "    !~Green~Add - {0}", Configuration.OpenVPNDriver + "\\" + Item.Value);
						// Within this block the local named File hides the static class, so the
						// class is written out as System.IO.File.
						FileStream File = System.IO.File.Create(Configuration.OpenVPNDriver + "\\" + Item.Value);
						File.Write(Buffer, 0, Buffer.Length); File.Close();
					} else {
						// Only a hash mismatch rewrites the file. An up-to-date file is left
						// alone, and its handle is not reopened for writing.
						using (MD5 MD5 = MD5.Create()) {
							byte[] HashCache = MD5.ComputeHash(Buffer);
							byte[] HashDisk = MD5.ComputeHash(System.IO.File.ReadAllBytes(Configuration.OpenVPNDriver + "\\" + Item.Value));
							if (!HashCache.SequenceEqual(HashDisk)) {
								Log.Add(DataTypes.LogType.Trace, "    {0}", Configuration.OpenVPNDriver + "\\" + Item.Value);
								Log.Add(DataTypes.LogType.Trace, "        !~Yellow~Cache - {0}", HashCache);
								Log.Add(DataTypes.LogType.Trace, "         !~Yellow~Disk - {0}", HashDisk);
								Log.LogPosition LogLine = Log.Add(DataTypes.LogType.Trace, "              - !~Magenta~Different. Updating... ");
								System.IO.File.Delete(Configuration.OpenVPNDriver + "\\" + Item.Value);
								FileStream File = System.IO.File.Create(Configuration.OpenVPNDriver + "\\" + Item.Value);
								File.Write(Buffer, 0, Buffer.Length); File.Close();
								LogLine.Append(DataTypes.LogType.Debug, "!~Green~Done.");
							}
						}
					}
				}
				// The single | evaluates both operands, so this is true when the copy is missing
				// or when Setup is set.
				if (!File.Exists(Configuration.AppDataExe) | Setup) {
					if (!Setup) {
						Log.Add(DataTypes.LogType.Trace, "    !~Green~Add - {0}", Configuration.AppDataExe);
						// The running executable is copied before the shortcuts below, which all
						// point at this copy.
						byte[] Buffer = System.IO.File.ReadAllBytes(Configuration.Exe);
						System.IO.File.WriteAllBytes(Configuration.AppDataExe, Buffer);
					}
					if (!Directory.Exists(Configuration.PathStartmenu + "\\LorbeRel")) {
						Directory.CreateDirectory(Configuration.PathStartmenu + "\\LorbeRel");
					}
					// The uninstall shortcut starts the same copy with the --remove argument.
					Shortcut.Create(Configuration.AppData + "\\Uninstall.lnk", Configuration.AppDataExe, "Uninstall", "--remove");
					Shortcut.Create(Configuration.PathDesktop + "\\LorbeRel.lnk", Configuration.AppDataExe, "LorbeRel");
					Shortcut.Create(Configuration.PathStartmenu + "\\LorbeRel\\LorbeRel.lnk", Configuration.AppDataExe, "LorbeRel");
					Driver.InstallDriver(false);
					AutoRun.Set(false);
					AutoRun.CreateAutoStartTask(false);
				} else {
					// Reached only when the copy exists and Setup is false. A changed running
					// executable then replaces the installed copy through File.Copy, after a
					// Delete, because Copy won't overwrite.
					using (MD5 MD5 = MD5.Create()) {
						byte[] HashDisk = MD5.ComputeHash(System.IO.File.ReadAllBytes(Configuration.AppDataExe));
						byte[] HashEmbedded = MD5.ComputeHash(System.IO.File.ReadAllBytes(Configuration.Exe));
						if (!HashDisk.SequenceEqual(HashEmbedded)) {
							Log.Add(DataTypes.LogType.Trace, "    {0}", Configuration.AppDataExe);
							Log.Add(DataTypes.LogType.Trace, "        !~Yellow~Cache - {0}", HashDisk);
							Log.Add(DataTypes.LogType.Trace, "         !~Yellow~Disk - {0}", HashEmbedded);
							Log.LogPosition LogLine = Log.Add(DataTypes.LogType.Trace, "              - !~Magenta~Different. Updating... ");
							System.IO.File.Delete(Configuration.AppDataExe);
							System.IO.File.Copy(Configuration.Exe, Configuration.AppDataExe);
							LogLine.Append(DataTypes.LogType.Debug, "!~Green~Done.");
						}
					}
				}
				// This and the next three blocks follow one pattern. A fixed Content key supplies
				// the bytes, which are written when the file is absent. When it exists, the old
				// file is deleted and rewritten with WriteAllBytes only on an MD5 mismatch.
				if (!File.Exists(Configuration.AppDataWatch)) {
					Log.Add(DataTypes.LogType.Trace, "    !~Green~Add - {0}", Configuration.AppDataWatch);
					byte[] Buffer = Content.Get<byte[]>("ProcessOverwatch");
					System.IO.File.WriteAllBytes(Configuration.AppDataWatch, Buffer);
				} else {
					using (MD5 MD5 = MD5.Create()) {
						byte[] Buffer = Content.Get<byte[]>("ProcessOverwatch");
						byte[] HashCache = MD5.ComputeHash(Buffer);
						byte[] HashDisk = MD5.ComputeHash(System.IO.File.ReadAllBytes(Configuration.AppDataWatch));
						if (!HashCache.SequenceEqual(HashDisk)) {
							Log.Add(DataTypes.LogType.Trace, "    {0}", Configuration.AppDataWatch);
							Log.Add(DataTypes.LogType.Trace, "        !~Yellow~Cache - {0}", HashCache);
							Log.Add(DataTypes.LogType.Trace, "         !~Yellow~Disk - {0}", HashDisk);
							Log.LogPosition LogLine = Log.Add(DataTypes.LogType.Trace, "              - !~Magenta~Different. Updating... ");
							System.IO.File.Delete(Configuration.AppDataWatch);
							System.IO.File.WriteAllBytes(Configuration.AppDataWatch, Buffer);
							LogLine.Append(DataTypes.LogType.Debug, "!~Green~Done.");
						}
					}
				}
				// Same check as above, for the updater.
				if (!File.Exists(Configuration.AppDataUpdate)) {
					Log.Add(DataTypes.LogType.Trace, "    !~Green~Add - {0}", Configuration.AppDataUpdate);
					byte[] Buffer = Content.Get<byte[]>("Updater");
					System.IO.File.WriteAllBytes(Configuration.AppDataUpdate, Buffer);
				} else {
					using (MD5 MD5 = MD5.Create()) {
						byte[] Buffer = Content.Get<byte[]>("Updater");
						byte[] HashCache = MD5.ComputeHash(Buffer);
						byte[] HashDisk = MD5.ComputeHash(System.IO.File.ReadAllBytes(Configuration.AppDataUpdate));
						if (!HashCache.SequenceEqual(HashDisk)) {
							Log.Add(DataTypes.LogType.Trace, "    {0}", Configuration.AppDataUpdate);
							Log.Add(DataTypes.LogType.Trace, "        !~Yellow~Cache - {0}", HashCache);
							Log.Add(DataTypes.LogType.Trace, "         !~Yellow~Disk - {0}", HashDisk);
							Log.LogPosition LogLine = Log.Add(DataTypes.LogType.Trace, "              - !~Magenta~Different. Updating... ");
							System.IO.File.Delete(Configuration.AppDataUpdate);
							System.IO.File.WriteAllBytes(Configuration.AppDataUpdate, Buffer);
							LogLine.Append(DataTypes.LogType.Debug, "!~Green~Done.");
						}
					}
				}
				// Same check, for the zip library the program ships.
				if (!File.Exists(Configuration.AppDataSharpZipLib)) {
					Log.Add(DataTypes.LogType.Trace, "    !~Green~Add - {0}", Configuration.AppDataSharpZipLib);
					byte[] Buffer = Content.Get<byte[]>("ICSharpCode_SharpZipLib");
					System.IO.File.WriteAllBytes(Configuration.AppDataSharpZipLib, Buffer);
				} else {
					using (MD5 MD5 = MD5.Create()) {
						byte[] Buffer = Content.Get<byte[]>("ICSharpCode_SharpZipLib");
						byte[] HashCache = MD5.ComputeHash(Buffer);
						byte[] HashDisk = MD5.ComputeHash(System.IO.File.ReadAllBytes(Configuration.AppDataSharpZipLib));
						if (!HashCache.SequenceEqual(HashDisk)) {
							Log.Add(DataTypes.LogType.Trace, "    {0}", Configuration.AppDataSharpZipLib);
							Log.Add(DataTypes.LogType.Trace, "        !~Yellow~Cache - {0}", HashCache);
							Log.Add(DataTypes.LogType.Trace, "         !~Yellow~Disk - {0}", HashDisk);
							Log.LogPosition LogLine = Log.Add(DataTypes.LogType.Trace, "              - !~Magenta~Different. Updating... ");
							System.IO.File.Delete(Configuration.AppDataSharpZipLib);
							System.IO.File.WriteAllBytes(Configuration.AppDataSharpZipLib, Buffer);
							LogLine.Append(DataTypes.LogType.Debug, "!~Green~Done.");
						}
					}
				}
				// Same check, for the task scheduler library. This is the last of the fixed-key
				// files.
				if (!File.Exists(Configuration.AppDataTaskScheduler)) {
					Log.Add(DataTypes.LogType.Trace, "    !~Green~Add - {0}", Configuration.AppDataTaskScheduler);
					byte[] Buffer = Content.Get<byte[]>("Microsoft_Win32_TaskScheduler");
					System.IO.File.WriteAllBytes(Configuration.AppDataTaskScheduler, Buffer);
				} else {
					using (MD5 MD5 = MD5.Create()) {
						byte[] Buffer = Content.Get<byte[]>("Microsoft_Win32_TaskScheduler");
						byte[] HashCache = MD5.ComputeHash(Buffer);
						byte[] HashDisk = MD5.ComputeHash(System.IO.File.ReadAllBytes(Configuration.AppDataTaskScheduler));
						if (!HashCache.SequenceEqual(HashDisk)) {
							Log.Add(DataTypes.LogType.Trace, "    {0}", Configuration.AppDataTaskScheduler);
							Log.Add(DataTypes.LogType.Trace, "        !~Yellow~Cache - {0}", HashCache);
							Log.Add(DataTypes.LogType.Trace, "         !~Yellow~Disk - {0}", HashDisk);
							Log.LogPosition LogLine = Log.Add(DataTypes.LogType.Trace, "              - !~Magenta~Different. Updating... ");
							System.IO.File.Delete(Configuration.AppDataTaskScheduler);
							System.IO.File.WriteAllBytes(Configuration.AppDataTaskScheduler, Buffer);
							LogLine.Append(DataTypes.LogType.Debug, "!~Green~Done.");
						}
					}
				}
			}
			// Same as the driver loop, with the same "_32"/"_64" key suffix, but written into the
			// OpenVPN binary directory.
			foreach (KeyValuePair<string, string> Item in Configuration.Binaries) {
				byte[] Buffer = Content.Get<byte[]>(Item.Key + "_" + (Configuration.MachineType == DataTypes.MachineType.x32 ? "32" : "64"));
				if (!File.Exists(Configuration.OpenVPNBinary + "\\" + Item.Value)) {
					Log.Add(DataTypes.LogType.Trace, "    !~Green~Add - {0}", Configuration.OpenVPNBinary + "\\" + Item.Value);
					FileStream File = System.IO.File.Create(Configuration.OpenVPNBinary + "\\" + Item.Value);
					File.Write(Buffer, 0, Buffer.Length); File.Close();
				} else {
					using (MD5 MD5 = MD5.Create()) {
						byte[] HashCache = MD5.ComputeHash(Buffer);
						byte[] HashDisk = MD5.ComputeHash(System.IO.File.ReadAllBytes(Configuration.OpenVPNBinary + "\\" + Item.Value));
						if (!HashCache.SequenceEqual(HashDisk)) {
							Log.Add(DataTypes.LogType.Trace, "    {0}", Configuration.OpenVPNBinary + "\\" + Item.Value);
							Log.Add(DataTypes.LogType.Trace, "        !~Yellow~Cache - {0}", HashCache);
							Log.Add(DataTypes.LogType.Trace, "         !~Yellow~Disk - {0}", HashDisk);
							Log.LogPosition LogLine = Log.Add(DataTypes.LogType.Trace, "              - !~Magenta~Different. Updating... ");
							System.IO.File.Delete(Configuration.OpenVPNBinary + "\\" + Item.Value);
							FileStream File = System.IO.File.Create(Configuration.OpenVPNBinary + "\\" + Item.Value);
							File.Write(Buffer, 0, Buffer.Length); File.Close();
							LogLine.Append(DataTypes.LogType.Debug, "!~Green~Done.");
						}
					}
				}
			}
			// The config name is both the Content key and the file name, with ".ovpn" appended. A
			// config "nl1" is written to OpenVPNConfig\nl1.ovpn. When two servers list the same
			// name, the second pass finds matching hashes and writes nothing.
			foreach (DataTypes.ServerGroup Group in Configuration.Servers) {
				foreach (DataTypes.VpnServer Server in Group.Servers) {
					foreach (string Config in Server.Configs) {
						byte[] Buffer = Content.Get<byte[]>(Config);
						if (!File.Exists(Configuration.OpenVPNConfig + "\\" + Config + ".ovpn")) {
							Log.Add(DataTypes.LogType.Trace, "    !~Green~Add - {0}", Configuration.OpenVPNConfig + "\\" + Config + ".ovpn");
							FileStream File = System.IO.File.Create(Configuration.OpenVPNConfig + "\\" + Config + ".ovpn");
							File.Write(Buffer, 0, Buffer.Length); File.Close();
						} else {
							using (MD5 MD5 = MD5.Create()) {
								byte[] HashCache = MD5.ComputeHash(Buffer);
								byte[] HashDisk = MD5.ComputeHash(System.IO.File.ReadAllBytes(Configuration.OpenVPNConfig + "\\" + Config + ".ovpn"));
								if (!HashCache.SequenceEqual(HashDisk)) {
									Log.Add(DataTypes.LogType.Trace, "    {0}", Configuration.OpenVPNConfig + "\\" + Config + ".ovpn");
									Log.Add(DataTypes.LogType.Trace, "        !~Yellow~Cache - {0}", HashCache);
									Log.Add(DataTypes.LogType.Trace, "         !~Yellow~Disk - {0}", HashDisk);
									Log.LogPosition LogLine = Log.Add(DataTypes.LogType.Trace, "              - !~Magenta~Different. Updating... ");
									System.IO.File.Delete(Configuration.OpenVPNConfig + "\\" + Config + ".ovpn");
									FileStream File = System.IO.File.Create(Configuration.OpenVPNConfig + "\\" + Config + ".ovpn");
									File.Write(Buffer, 0, Buffer.Length); File.Close();
									LogLine.Append(DataTypes.LogType.Debug, "!~Green~Done.");
								}
							}
						}
					}
				}
			}
		}
	}
}
