/*
 * One device command: a command byte, such as the codes in Commands, plus a 16-bit data value that
 * stays 0 when the one-argument constructor is used.
 */
using Newtonsoft.Json;
using System.IO.Compression;

namespace CALVATO.mode
{
    public class Command
    {
        public byte command;
        public ushort data;

        public Command(byte command)
        {
            this.command = command;
        }

        public Command(byte command, ushort data)
        {
            this.command = command;
            this.data = data;
        }
    }
}
