// Stand-in for System.Management (WMI), compiled into the tool only on a build that is not on Windows,
// where WMI does not exist. It answers the one query the tool makes, the Name of each Win32_PnPEntity,
// for the serial ports present: each entry of the working directory named COM and digits (a link to
// the port, as socat makes it) is listed as Windows names a port over a Bluetooth link.
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management {
	public class ManagementClass {
		public ManagementClass(string path) {
		}

		public ManagementObject[] GetInstances() {
			return Directory.GetFileSystemEntries(".")
				.Select(Path.GetFileName)
				.Where(name => Regex.IsMatch(name, "^COM[0-9]+$"))
				.OrderBy(name => name, StringComparer.Ordinal)
				.Select(name => new ManagementObject("Bluetooth リンク経由の標準シリアル (" + name + ")"))
				.ToArray();
		}
	}

	public class ManagementObject {
		readonly string name;

		internal ManagementObject(string name) {
			this.name = name;
		}

		public object GetPropertyValue(string propertyName) {
			return propertyName == "Name" ? name : null;
		}
	}
}
