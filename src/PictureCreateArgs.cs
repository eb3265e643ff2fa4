/*
 * Carries event data from ThumbHelper to Program: the thumbnail path, its bare file name and a
 * success flag for a created picture, or a text message when the run must end.
 */
using System;

namespace FenviVik
{
    public class PictureCreateArgs : EventArgs
    {
        private string _fileName;
        public string fileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                if (_fileName == null)
                    return;
                _fileName = value;
            }
        }

        private string _filePath;
        public string filePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                if (_filePath == value)
                    return;
                else
                    _filePath = value;
            }
        }

        private int _isSuccessed;
        /// <summary>
        /// Holds 1 when CreateMediaItem kept the saved JPEG, and 0 when the file was too small, or
        /// for the "fail" report sent on exit.
        /// </summary>
        public int IsSuccessed
        {
            get
            {
                return _isSuccessed;
            }
            set
            {
                if (_isSuccessed == value)
                    return;
                else
                    _isSuccessed = value;
            }
        }

        /// <summary>
        /// Writes the backing fields directly, so none of the property setters' checks run while
        /// the arguments are built.
        /// </summary>
        public PictureCreateArgs(string filepath, string filename , int issuccessed)
        {
            this._filePath = filepath;
            this._fileName = filename;
            this._isSuccessed = issuccessed;
          

        }
    }

    public class ProgramExitArgs : EventArgs
    {
        private string _message;
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }

        }

        /// <summary>
        /// Gets an exception stack trace, the media error text or a fixed failure note, depending
        /// on which ThumbHelper path raised the exit.
        /// </summary>
        public ProgramExitArgs(string message)
        {
            this._message = message;
        }

    }
}
