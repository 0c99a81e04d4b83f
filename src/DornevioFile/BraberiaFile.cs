/*
 * Wraps a single existing file behind an IFileSystem, offering whole-file reads, buffered or
 * immediate appends and whole-file overwrites. The path is kept only if the file exists at
 * construction; otherwise it stays empty and lenght reports -1. Append and Appendline only collect
 * text in memory until Flush writes it all in call order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;

namespace MelneVel.DornevioFile
{
    public class BraberiaFile
    {
        private readonly IFileSystem _FileSystem;

        /// <summary>
        /// Queries the file system on every get, so it follows later writes; -1 covers both an
        /// empty path and any failure, such as the file having been deleted since construction.
        /// </summary>
        public long lenght
        {
            get
            {
                if (string.IsNullOrEmpty(_path))
                    return -1;

                try
                {
                    return _FileSystem.FileInfo.FromFileName(_path).Length;
                }
                catch
                {
                    return -1;
                }
            }
        }

        private string _path = string.Empty;
        private List<string> _LinesToAppend = new List<string>();

        public BraberiaFile(string path)
        {
            _FileSystem = new FileSystem();

            if (_FileSystem.File.Exists(path)) _path = path;
        }
        public BraberiaFile(string path, IFileSystem fileSystem)
        {
            _FileSystem = fileSystem;

            if (_FileSystem.File.Exists(path)) _path = path;
        }

        #region GETTERS
        public string GetPath()
        {
            return _path;
        }
        public string GetText()
        {
            return _FileSystem.File.ReadAllText(_path);
        }

        public byte[] GetBytes()
        {
            return _FileSystem.File.ReadAllBytes(_path);
        }

        public List<string> GetLines()
        {
            return _FileSystem.File.ReadAllLines(_path).ToList();
        }

        public Stream GetStream()
        {
            return _FileSystem.File.OpenRead(_path);
        }
        #endregion


        #region IO WRITE
        public void Append(string text)
        {
            _LinesToAppend.Add(text);
        }
        public void Appendline(string line)
        {
            _LinesToAppend.Add(string.Format("{0}{1}", line, Environment.NewLine));
        }

        /// <summary>
        /// Writes and closes at once, leaving any text buffered for Flush untouched.
        /// </summary>
        public void AppendAndApply(string text)
        {
            using (StreamWriter sw = _FileSystem.File.AppendText(_path))
            {
                sw.Write(text);
            }
        }
        public void AppendAndApplyLine(string line)
        {
            using (StreamWriter sw = _FileSystem.File.AppendText(_path))
            {
                sw.WriteLine(line);
            }
        }

        public void Flush()
        {
            // For example, Append("a") then Appendline("b") writes "ab" and a newline in one
            // write; if opening or writing throws, Clear is skipped and the entries stay pending.
            using (StreamWriter sw = _FileSystem.File.AppendText(_path))
            {
                sw.Write(string.Concat(_LinesToAppend));
                _LinesToAppend.Clear();
            }
        }

        /// <summary>
        /// Overwrites the whole file; any exception is swallowed and reported as false.
        /// </summary>
        public bool Save(string text)
        {
            try
            {
                _FileSystem.File.WriteAllText(_path, text);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// The stream is rewound and decoded as ASCII first, so a non-seekable stream gives false
        /// and bytes above 127 are written as '?'.
        /// </summary>
        public bool Save(Stream stream)
        {
            try
            {
                _FileSystem.File.WriteAllText(_path, StreamConverter.ToString(stream));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public bool Save(byte[] bytes)
        {
            try
            {
                _FileSystem.File.WriteAllBytes(_path, bytes);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
