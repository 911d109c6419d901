/*
 * Unpacks the pack file named by the first argument through VelmeRaFileReader.ReadPack, passing
 * the second argument or an empty string, and returns 0 on success or -1 otherwise, showing read
 * errors in a message box.
 */
using System.Windows;

namespace TBPackUncompress {
    class Program {
        static int Main(string[] args) {

            bool unpacked = false;

            try {
                if (args.Length == 0) {
                    // With no arguments there is no pack path, so it exits before creating the
                    // reader.
                    return -1;
                }

                // The using block disposes the reader even when ReadPack throws.
                using (var tbReader = new VelmeRa.Decode.VelmeRaFileReader()) {

                    if (args.Length == 1) {
                        if (tbReader.ReadPack(args[0],"")) {
                            unpacked = true;
                        }
                    } else {
                        if (tbReader.ReadPack(args[0], args[1])) {
                            unpacked = true;
                        }
                    }
                }
            } catch (VelmeRa.Decode.TBOReadException ex) {
                // Only TBOReadException is caught; any other exception leaves Main.
                MessageBox.Show(ex.Message);
            }

            // A false ReadPack result and a caught TBOReadException both leave unpacked false, so
            // both return -1.
            if (unpacked == false) {
                return -1;
            }

            return 0;
        }
    }
}
