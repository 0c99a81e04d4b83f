/*
 * Holds an rsync signature as one byte array that grows by copying each time a part is added, in
 * the same way as the delta holder.
 */
using System;

namespace MelneVel.DornevioFile
{
    public class BraberiaFileSignature
    {
        private byte[] _signature = new byte[0];
        /// <summary>
        /// Returns the stored array itself, not a copy.
        /// </summary>
        public byte[] Signature { get { return _signature; } }

        public long Size { get { return _signature.Length; } }

        public BraberiaFileSignature() { }
        public BraberiaFileSignature(byte[] signature)
        {
            _signature = signature;
        }
        public BraberiaFileSignature(System.IO.Stream signature)
        {
            // Reads the stream to its end from its current position and does not dispose it.
            _signature = StreamConverter.ToBytes(signature);
        }

        public void Append(byte[] part)
        {
            var size = _signature.Length + part.Length;
            var newBytes = new byte[size];

            Array.Copy(_signature, 0, newBytes, 0, _signature.Length);
            Array.Copy(part, 0, newBytes, _signature.Length, part.Length);

            _signature = newBytes;
        }
        public void Append(System.IO.Stream part)
        {
            Append(StreamConverter.ToBytes(part));
        }
    }
}
