/*
 * Frames outgoing messages and reassembles incoming ones from a byte stream in which each frame
 * starts with a 4-byte header. Pack prefixes a payload with that header. PushData is fed each
 * received chunk, cuts complete frames out of it, queues their payloads and keeps any trailing
 * partial frame in _buffer for the next call. GetData then pops queued payloads oldest first.
 * PushData and GetData share _list, _buffer and _length, so one instance follows a single stream.
 */
using System;
using System.Collections;
using System.Net;
using New.PokerCommon.Net.Interface;
using UnityEngine;

namespace New.PokerCommon.Net.JJImpl
{
    public class JJDataPack : IDataPack
    {
        private const int MESSAGE_VER = 0x03;
        private const int BUFFER_SIZE = 40 * 1024;
        /// <summary>
        /// Header layout: a version byte, a flag byte, then the total frame length (header
        /// included) as a big-endian 16-bit value.
        /// </summary>
        private const int HEADER_SIZE = 4;

        private readonly ArrayList _list = new ArrayList();
        private  int _length;
        private readonly byte[] _buffer = new byte[BUFFER_SIZE];

        /// <summary>
        /// The flag byte is 0 when bEncrypt is set and 1 otherwise. Example: 10 payload bytes give
        /// a 14-byte frame, 03 flag 00 0E, followed by the payload.
        /// </summary>
        public byte[] Pack(byte[] data, bool bEncrypt)
        {
            Int16 length = (Int16) (data.Length + HEADER_SIZE);
            var pData = new Byte[length];
            pData[0] = MESSAGE_VER;
            pData[1] = (byte) (bEncrypt ? 0 : 1);
            pData[2] = (Byte) (length >> 8);
            pData[3] = (Byte) length;
            Array.Copy(data, 0, pData, HEADER_SIZE, data.Length);
            return pData;
        }

        /// <summary>
        /// Returns the number of payloads waiting in the queue, including ones not yet taken by
        /// GetData. Returns 0 when only a partial frame was stored. Returns -1 on a wrong version
        /// byte, a frame longer than BUFFER_SIZE, stored bytes that would overflow _buffer, or any
        /// exception.
        /// </summary>
        public int PushData(byte[] data, int len)
        {
            byte[] pBuffer = null;
            int iPos = 0, buf_len = 0;

            try{
                int iHeadLen;

                // A partial frame left from the previous call is completed before the new data is
                // scanned.
                if (0 < _length) {
                    buf_len = _length + len;
                    // There is still not even a whole header, so the bytes are appended and the
                    // call waits for more.
                    if (HEADER_SIZE > buf_len) {
                        if (BUFFER_SIZE >= buf_len) {
                            Array.Copy(data, 0, _buffer, _length, len);
                            _length = buf_len;
                        }
                        else {
                            return -1;
                        }
                        return 0;
                    }
                    // Tops the header up to 4 bytes so its length field can be read; iPos records
                    // how much of data has been used.
                    if (HEADER_SIZE > _length) {
                        iPos = HEADER_SIZE - _length;
                        Array.Copy(data, 0, _buffer, _length, iPos);
                        _length += iPos;
                        len -= iPos;
                    }
                    if (MESSAGE_VER == _buffer[0]) {
                        //BitConverter.ToInt16转换后，中间有一个为0不能转换，Convert.ToInt16转换后为0
                        iHeadLen = BitConverter.ToInt16(_buffer, 2);
                        // BitConverter reads the two bytes in host order and NetworkToHostOrder
                        // converts them from big-endian, so bytes 00 0E give 14 on any host.
                        iHeadLen = IPAddress.NetworkToHostOrder((short) iHeadLen);

                        // The new bytes finish the frame: the buffered part plus the first buf_len
                        // bytes of data form the payload, and the rest of data goes on to the
                        // loop. Example: 6 bytes stored of a 10-byte frame plus 4 new bytes give a
                        // 6-byte payload, leaving len at 0.
                        if (_length + len >= iHeadLen) {
                            buf_len = iHeadLen - _length;
                            pBuffer = new Byte[iHeadLen - HEADER_SIZE];
                            Array.Copy(_buffer, HEADER_SIZE, pBuffer, 0, _length - HEADER_SIZE);
                            Array.Copy(data, iPos, pBuffer, _length - HEADER_SIZE, buf_len);
                            iPos += buf_len;
                            len -= buf_len;
                            _list.Add(pBuffer);
                        }
                        else {
                            buf_len = _length + len;
                            if (BUFFER_SIZE >= buf_len) {
                                Array.Copy(data, iPos, _buffer, _length, len);
                                _length = buf_len;
                            }
                            else {
                                return -1;
                            }
                            return 0;
                        }
                    }
                    else {
                        return -1;
                    }
                }

                // Cuts whole frames straight from data while at least a header remains; a frame
                // that has not fully arrived ends the loop.
                while (HEADER_SIZE <= len) {
                    if (MESSAGE_VER == data[iPos]) {
                        //BitConverter.ToInt16转换后，中间有一个为0不能转换，Convert.ToInt16转换后为0
                        iHeadLen = BitConverter.ToInt16(data, iPos + 2);
                        iHeadLen = IPAddress.NetworkToHostOrder((short) iHeadLen);

                        if (BUFFER_SIZE < iHeadLen) {
                            return -1;
                        }
                        if (len >= iHeadLen) {
                            pBuffer = new Byte[iHeadLen - HEADER_SIZE];
                            Array.Copy(data, iPos + HEADER_SIZE, pBuffer, 0, pBuffer.Length);
                            iPos += iHeadLen;
                            len -= iHeadLen;
                            if (pBuffer != null) {
                                _list.Add(pBuffer);
                            }
                            else {
                                return -1;
                            }
                        }
                        else {
                            break;
                        }
                    }
                    else {
                        return -1;
                    }
                }
                // Whatever is left, a partial header or a partial frame, is kept at the start of
                // _buffer for the next call.
                Array.Copy(data, iPos, _buffer, 0, len);
                _length = len;
            }
            catch (Exception ex){
                Debug.Log("NetConnection.OnRead, exp: " + ex.Message);
                return -1;
            }

            return _list.Count;

        }

        public byte[] GetData()
        {
            // Returns the oldest queued payload, header already stripped, and removes it; returns
            // null when nothing is queued.
            byte[] data = null;
            if (_list.Count > 0) {
                data = (byte[]) _list[0];
                _list.RemoveAt(0);
            }
            return data;
        }
    }
}
