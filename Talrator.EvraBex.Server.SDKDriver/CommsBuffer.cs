using System;
using System.Text;

namespace Talrator.EvraBex.Server.SDKDriver
{
    public class CommsBuffer
    {
        private byte[] _data;
        public byte[] Data
        {
            get { return _data; }
        }
        private int _dataLength;
        public int DataLength
        {
            get { return _dataLength; }
        }
        private int _bufferSize;
        public CommsBuffer(int maxlength)
        {
            _bufferSize = maxlength;
            _data = new byte[maxlength];
            _dataLength = 0;
        }

        public void ClearBuffer()
        {
            lock (_data)
            {
                // Cleared in place: _data is also the lock object, so it is never replaced.
                Array.Clear(_data, 0, _data.Length);
                _dataLength = 0;
            }
        }

        public void RemoveBytes(int size, int start = 0)
        {
            lock (_data)
            {
                if ((_data != null) && (size > 0))
                {
                    if (start < _dataLength)
                    {
                        if (start + size >= _dataLength)
                        {
                            // Ending within or past the data, handle the assignment directly
                            _dataLength = start;
                        }
                        else
                        {
                            // Ending is in the middle of the data, iterate down through
                            // the bytes for the remaining data
                            int newStartPosition = start + size;
                            int remainingLength = _dataLength - newStartPosition;
                            Array.Copy(_data, newStartPosition, _data, start, remainingLength);
                            // Adjust the remaining length of the buffer
                            _dataLength -= size;
                        }
                    }
                }
            }
        }

        public void AddBytes(byte[] data, int length)
        {
            if (data != null)
            {
                // Add the data to the end of the buffer; the offset is worked out under the same lock
                lock (_data)
                {
                    int trueLength = data.Length < length ? data.Length : length;
                    // Determine if we need to clear out the buffer length
                    int offset = 0;
                    if (_dataLength + trueLength > _bufferSize)
                    {
                        offset = (_dataLength + trueLength) - _bufferSize;
                    }

                    if (offset >= _dataLength)
                    {
                        _dataLength = trueLength > _bufferSize ? _bufferSize : trueLength;
                        Array.Copy(data, trueLength > _bufferSize ? trueLength - _bufferSize : 0, _data, 0, _dataLength);
                    }
                    else
                    {
                        if (offset > 0)
                        {
                            // Move the bytes down to the start
                            Array.Copy(_data, offset, _data, 0, _dataLength - offset);
                            _dataLength -= offset;
                        }
                        Array.Copy(data, 0, _data, _dataLength, trueLength);
                        _dataLength += trueLength;
                    }
                }
            }
        }

        public string GetDataString()
        {
            if (_dataLength == 0)
            {
                return "";
            }
            else
            {
                System.Text.ASCIIEncoding encoder = new ASCIIEncoding();
                string retVal = "";
                lock (_data)
                {
                    retVal = encoder.GetString(_data, 0, _dataLength);
                }
                return retVal;
            }
        }
    }
}
