/*
 * Produces a per-user machine identifier for activation and trial lookups. The first call builds
 * it from the system drive's volume serial and a random seed GUID kept in the registry, then
 * caches the result as MachineId. Once that value is cached, later calls return it without reading
 * the volume or the seed. Registry and native-call failures are swallowed, so the method returns a
 * value instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using CaptionRefAssist.Licensing;

namespace CaptionRefAssist.VstoLicensing
{
    internal sealed class MachineHashProvider : IMachineHashProvider
    {
        /// <summary>
        /// Only the serial number is used; the name buffers are passed as null with zero sizes.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetVolumeInformation(
            string rootPathName,
            string volumeNameBuffer,
            uint volumeNameSize,
            out uint volumeSerialNumber,
            out uint maximumComponentLength,
            out uint fileSystemFlags,
            string fileSystemNameBuffer,
            uint fileSystemNameSize);

        public string GetMachineHash()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\CaptionRefAssist\\V3"))
                {
                    if (key != null)
                    {
                        string cached = Convert.ToString(key.GetValue("MachineId"));
                        // Any non-blank cached value is returned as it is, without rebuilding it
                        // from the current volume.
                        if (!string.IsNullOrWhiteSpace(cached)) return cached;
                    }
                }
            }
            catch
            {
            }

            string volumeSerial = ReadVolumeSerial();
            // The seed keeps hashes distinct between machines that report the same volume serial.
            string seed = ReadOrCreateSeed();
            string hash = MachineHash.BuildMachineHash(volumeSerial, seed);

            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\CaptionRefAssist\\V3"))
                {
                    key.SetValue("MachineId", hash, RegistryValueKind.String);
                }
            }
            catch
            {
            }

            return hash;
        }

        private static string ReadOrCreateSeed()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\CaptionRefAssist\\V3"))
                {
                    string seed = Convert.ToString(key.GetValue("MachineSeed"));
                    if (!string.IsNullOrWhiteSpace(seed)) return seed;
                    // Format D is the 36-character hyphenated GUID form.
                    seed = Guid.NewGuid().ToString("D");
                    key.SetValue("MachineSeed", seed, RegistryValueKind.String);
                    return seed;
                }
            }
            catch
            {
                // When the registry cannot be used, a fresh seed is returned without being saved.
                return Guid.NewGuid().ToString("D");
            }
        }

        private static string ReadVolumeSerial()
        {
            try
            {
                string root = Environment.GetEnvironmentVariable("SystemDrive");
                // Example: SystemDrive "C:" becomes root "C:\", the form GetVolumeInformation
                // needs.
                if (string.IsNullOrWhiteSpace(root)) root = "C:";
                if (!root.EndsWith("\\")) root += "\\";
                uint serial;
                uint maximumComponentLength;
                uint fileSystemFlags;
                if (GetVolumeInformation(root, null, 0, out serial, out maximumComponentLength, out fileSystemFlags, null, 0))
                {
                    // Eight uppercase hex digits with leading zeros; serial 0x1A2B gives
                    // "00001A2B".
                    return serial.ToString("X8");
                }
            }
            catch
            {
            }
            // Null is passed on to BuildMachineHash when the serial cannot be read.
            return null;
        }
    }
}
