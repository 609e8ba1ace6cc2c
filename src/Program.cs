/*
 * Lists the machine's network connections and shows which of them are stored in a registry key
 * under HKLM, using the 64-bit view. It then reads one line of numbers and either stores the
 * chosen networks or deletes the key. Each stored value is named after a network and holds that
 * network's GUID as a string, and ShowSettings resolves each GUID back through NetworkListManager.
 * The numbers entered are 1-based positions in the array Main prints, and SaveSettings indexes
 * that same array.
 */
using System;
using System.Linq;
using Microsoft.WindowsAPICodePack.Net;
using Microsoft.Win32;

namespace NLMConfig
{
    class Program
    {
        /// <summary>
        /// Path relative to HKLM, shared by the clear, show and save methods.
        /// </summary>
        private const string RegKey = @"Software\NetLocationMonitor";

        static void ClearSettings() {
            try {
                RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                RegistryKey key;
                // Deletes only when the key exists, since DeleteSubKey throws on a missing key;
                // any exception, such as lacking rights, prints the failure and skips the success
                // message.
                if ((key = root.OpenSubKey(RegKey)) != null) {
                    key.Close();
                    root.DeleteSubKey(RegKey);
                }
            } catch (Exception) {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Failed to delete registry key {0}", RegKey);
                return;
            }
            Console.WriteLine("Settings cleared.");
        }

        static void ShowSettings() {
            try {
                RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                RegistryKey key;
                if ((key = root.OpenSubKey(RegKey)) != null) {
                    Console.WriteLine("\nCurrently monitored connections:");
                    foreach (String name in key.GetValueNames()) {
                        // Each value should be a GUID string written by SaveSettings; a non-string
                        // value, a malformed GUID or an unknown network throws, and the catch ends
                        // the listing with an error.
                        String value = (String) key.GetValue(name);
                        var net = NetworkListManager.GetNetwork(new Guid(value));
                        // Prints the network's current name from the network list, not the
                        // registry value name.
                        Console.WriteLine("{0}: {1}", net.Name, net.NetworkId);
                    }
                    key.Close();
                }
                else {
                    Console.WriteLine("No settings found in registry.");
                }

            } catch (Exception) {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Failed to get settings");
            }
        }

        static void SaveSettings(Network[] nets, int[] nums) {
            RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            // check if key exists
            RegistryKey key;
            // Opened writable; if that yields null or throws, creation is tried next.
            try { key = root.OpenSubKey(RegKey, true); } catch (Exception) { key = null; }
            if (key == null) {
                // try creating key
                try { key = root.CreateSubKey(RegKey); } catch (Exception) { key = null; }
                if (key == null) {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("Failed to open registry key {0} for writing, do you have privileges for it?", RegKey);
                    return;
                }
            }
            try {
                // Numbers are 1-based, so input "1 3" writes nets[0] and nets[2]. A 0 or a number
                // above nets.Length throws and reports an error, but values already written stay.
                // Networks sharing a name share one value, so the last one wins.
                foreach (int num in nums) {
                    key.SetValue(nets[num-1].Name, nets[num-1].NetworkId.ToString());
                }
            } catch (Exception) {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Error saving settings");
                return;
            }
            Console.WriteLine("Settings saved.");
            return;
        }
        
        static void Main(string[] args)
        {

            Console.ForegroundColor = ConsoleColor.White;
            Console.Write("Network Location Monitor by ");
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine("Blue Finch");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("=====================================\n");

            Console.Write("Your network connections (");
            Console.ForegroundColor = ConsoleColor.Cyan; Console.Write("Name, "); Console.ForegroundColor = ConsoleColor.Yellow; Console.Write("Location, ");
            Console.ForegroundColor = ConsoleColor.Green; Console.Write("Connectivity state, "); Console.ForegroundColor = ConsoleColor.Gray; Console.Write("GUID):\n");

            // All connectivity levels are included, so disconnected networks are listed too; this
            // order fixes the numbers the user types.
            var nets = NetworkListManager.GetNetworks(NetworkConnectivityLevels.All).ToArray();
            for (int i = 0; i < nets.Length; ++i) {
                Console.ForegroundColor = ConsoleColor.White; Console.Write("{0}: ", i + 1);
                Console.ForegroundColor = ConsoleColor.Cyan; Console.Write("{0} ", nets[i].Name);
                Console.ForegroundColor = ConsoleColor.Yellow; Console.Write("{0} ", nets[i].Category);
                Console.ForegroundColor = ConsoleColor.Green; Console.Write("{0} ", nets[i].Connectivity);
                Console.ForegroundColor = ConsoleColor.Gray; Console.Write("{0} \n", nets[i].NetworkId);
            }
            ShowSettings();
            Console.WriteLine("\nWhich connection to activate location monitoring for?\nEnter numbers separated by spaces (like 1 3 23), enter nothing to clear settings:");
            String line = Console.ReadLine();
            // Only a truly empty line clears. A line of spaces goes on to parsing and yields no
            // numbers, so SaveSettings writes nothing yet still reports success.
            if (String.IsNullOrEmpty(line)) {
                ClearSettings();
            }
            else {
                int[] nums;
                try {
                    // Space, tab, comma and semicolon all separate entries, so "1,3; 5" gives [1,
                    // 3, 5]; any non-integer token fails the whole line.
                    var split = line.Trim().Split(new char[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    nums = split.Select(str => Int32.Parse(str)).ToArray();
                } catch (Exception) {
                    Console.ForegroundColor = ConsoleColor.Red; Console.WriteLine("Invalid number."); return;
                }
                SaveSettings(nets, nums);
            }
            // Shows the stored state again so the result of the clear or save is visible.
            ShowSettings();
        }
    }
}
