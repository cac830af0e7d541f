/*
 * Detects installed .NET Framework versions by walking the machine registry key
 * SOFTWARE\Microsoft\NET Framework Setup\NDP. Each version it finds is recorded as a bit in a
 * flags value. Collect recurses through every subkey. For each subkey that has a Version value and
 * Install equal to 1, it passes the version and SP to Check, which sets the matching flag. Test
 * runs Collect on every call and then checks the requested flags.
 */
using System;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace FenroZo.Code.Helpers {
public static class NetFrameworkTester
{
    /// <summary>
    /// Each member is a distinct power of two, so several versions can be combined in one value.
    /// </summary>
    [Flags]
    public enum Frameworks
    {
        none = 0,
        v20 = 1,
        v30 = 2,
        v35 = 4,
        v35sp1 = 8,
        v35sp2 = 16,
        v40 = 32,
        v45 = 64,
        v50 = 128
    }

    /// <summary>
    /// Nothing ever clears this, so flags from earlier scans stay set.
    /// </summary>
    static Frameworks Installed = Frameworks.none;

    /// <summary>
    /// Only the leading major.minor is compared, so "4.0.30319" counts as "4.0". For 3.5 a service
    /// pack value sets only the SP flag; an SP of 0 counts as plain 3.5, and an SP of 3 sets nothing.
    /// </summary>
    static void Check(string version, string sp = null) {
        Regex ver = new Regex(@"^([0-9]+\.[0-9]+)");
        if(!ver.Match(version).Success) {
            return;
        }

        // The regex is anchored and has one group, so the whole match equals group 1. For example,
        // "2.0.50727" becomes "2.0".
        string id = ver.Match(version).Groups[0].Value;
        switch(id) {
        case "2.0":
            if((Installed & Frameworks.v20) != Frameworks.v20) Installed |= Frameworks.v20;
        break;

        case "3.0":
            if((Installed & Frameworks.v30) != Frameworks.v30) Installed |= Frameworks.v30;
        break;
        
        case "3.5":
            if(sp != null && sp != "0") {
                switch(sp) {
                    case "1":
                        if((Installed & Frameworks.v35sp1) != Frameworks.v35sp1) Installed |= Frameworks.v35sp1;
                    break;
                    case "2":
                        if((Installed & Frameworks.v35sp2) != Frameworks.v35sp2) Installed |= Frameworks.v35sp2;
                    break;
                }
            } else {
                if((Installed & Frameworks.v35) != Frameworks.v35) Installed |= Frameworks.v35;
            }
        break;

        case "4.0":
            if((Installed & Frameworks.v40) != Frameworks.v40) Installed |= Frameworks.v40;
        break;

        case "4.5":
            if((Installed & Frameworks.v45) != Frameworks.v45) Installed |= Frameworks.v45;
        break;

        case "5.0":
            if((Installed & Frameworks.v50) != Frameworks.v50) Installed |= Frameworks.v50;
        break;

        }
    }

    public static bool Test(Frameworks fw)
    {
        Collect();
        
        // True if any requested flag is set. For example, Test(v40 | v45) is true with only 4.5
        // present, and Test(none) is always false.
        if((Installed & fw) != Frameworks.none) return true;
        else return false;
    }

    public static void Collect(RegistryKey hk = null) {
        // Only the outer call passes no key. Recursive calls pass the subkey being scanned.
        bool root = hk == null;
        if(root) {
    		hk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP", false);
        }
    	foreach (String keyName in hk.GetSubKeyNames()) {
    		RegistryKey key = hk.OpenSubKey(keyName, false);
            
            object sp = key.GetValue("SP", null);
            object ver = key.GetValue("Version", null);
    		if (ver != null) { 
    			// Install counts only when it is the integer 1. Registry DWORD values come back as
    			// int.
    			if (1.Equals(key.GetValue("Install"))) {
                    Check(ver.ToString(), sp != null ? sp.ToString() : null);
                }
            } 

    		Collect(key);
    		key.Close();
    	}
        // Subkeys are closed by the loop above; the NDP key opened here is closed here.
        if(root) hk.Close();
    }
}
}
