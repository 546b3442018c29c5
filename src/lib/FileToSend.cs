/*
 * Carries file paths with a type byte, receive flag and file count.
 */
using System;

namespace CALVATO.lib
{
    class FileToSend
    {
        public string[] Paths { get; set; }
        public byte Type { get; set; }
        public bool Receive { get; set; }
        public byte CountFile { get; set; }
    }
}
