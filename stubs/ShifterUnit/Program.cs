// Stand-in for the quick-shifter unit, a device that this machine does not have. It speaks the unit's
// side of the serial link over its standard input and output, which socat joins to a pty linked as
// COMn in the tool's folder (see README.md). The status it reports comes from its command line; the
// settings start at values that the tool's lists hold and then keep what the tool writes.
using System;
using System.Collections.Generic;
using System.IO;

namespace ShifterUnit {
	static class Program {
		static int Main(string[] args) {
			if (args.Length != 7) {
				Console.Error.WriteLine("usage: mono ShifterUnit.exe rpm rod_sensor gear speed option_data version_x10 hardware_type");
				return 2;
			}
			int[] value = Array.ConvertAll(args, int.Parse);
			int rpm = value[0], rod = value[1], gear = value[2], speed = value[3], option = value[4];
			int map = 0;
			// Each setting block as its write frame carries it after the length byte, ending with 4; its
			// reply frame is the type letter, its length, then these bytes.
			var settings = new Dictionary<char, byte[]> {
				{ 'T', new byte[] { 0, 4 } },
				{ 'C', new byte[] { 50, 2, 30, 0x02, 0x00, 10, 1, 80, 0, 0, 0x0B, 0xB8, 0, 0, 4 | 16, 4 } },
				{ 'L', new byte[] { 10, 0x13, 0x88, 4 } },
				{ 'M', new byte[] { 80, 80, 80, 80, 80, 1, 4 } },
				{ 'G', new byte[] { 0x3A, 0x98, 0x2A, 0xF8, 0x23, 0x28, 0x1D, 0x4C, 0x19, 0x64, 0x16, 0xA8, 4 } },
			};
			Stream input = Console.OpenStandardInput();
			Stream output = Console.OpenStandardOutput();
			int type;
			while ((type = input.ReadByte()) >= 0) {
				int request = input.ReadByte();
				byte[] reply = null;
				if (request == 'W') {
					byte[] frame = new byte[input.ReadByte() - 3];
					for (int i = 0; i < frame.Length; i++) frame[i] = (byte)input.ReadByte();
					settings[(char)type] = frame;
					Console.Error.WriteLine((char)type + "W " + (frame.Length + 3) + " " + string.Join(" ", frame));
				} else if (request != 'R') {
					continue;
				} else if (type == 'V') {
					reply = new byte[] { (byte)'V', 5, (byte)value[5], (byte)value[6], 4 };
				} else if (type == 'A') {
					// Bytes 5 and 6 carry the option harness's data when the option flag is set, else the speed.
					int shown = (settings['C'][14] & 1) == 1 ? option : speed;
					reply = new byte[] { (byte)'A', 13, (byte)(rpm >> 8), (byte)rpm, (byte)(rod >> 8), (byte)rod,
						(byte)gear, (byte)(shown >> 8), (byte)shown, 0, 0, (byte)map, 4 };
				} else if (type == 'P') {
					map ^= 1;
				} else if ("TCLMG".IndexOf((char)type) >= 0) {
					byte[] block = settings[(char)type];
					reply = new byte[block.Length + 2];
					reply[0] = (byte)type;
					reply[1] = (byte)reply.Length;
					block.CopyTo(reply, 2);
				}
				if (reply != null) {
					output.Write(reply, 0, reply.Length);
					output.Flush();
				}
			}
			return 0;
		}
	}
}
