/*
 * Holds an rsync delta as one byte array that grows by copying each time a part is added.
 */
using System;

namespace MelneVel.DornevioFile
{
    public class BraberiaFileDelta
    {
        private byte[] _delta = new byte[0];
        /// <summary>
        /// Returns the stored array itself, not a copy, so changes made through it alter this
        /// delta.
        /// </summary>
        public byte[] Delta { get { return _delta; } }

        public long Size { get { return Delta.Length; } }

        public BraberiaFileDelta() { }
        public BraberiaFileDelta(byte[] delta)
        {
            _delta = delta;
        }
        public BraberiaFileDelta(System.IO.Stream delta)
        {
            _delta = StreamConverter.ToBytes(delta);
        }

        public void Append(byte[] part)
        {
            // For example, a 4-byte delta plus a 3-byte part gives a new 7-byte array with the
            // part starting at offset 4.
            var size = _delta.Length + part.Length;
            var newBytes = new byte[size];

            Array.Copy(_delta, 0, newBytes, 0, _delta.Length);
            Array.Copy(part, 0, newBytes, _delta.Length, part.Length);

            _delta = newBytes;
        }
        public void Append(System.IO.Stream part)
        {
            Append(StreamConverter.ToBytes(part));
        }
    }
}
