/*
 * Serializable message record for the socket layer, holding an operation kind, an operation state,
 * a connection string and client and server IP strings. All five are set by the constructor and
 * can be replaced through public setters. SocketUtility.Send and Receive carry it over a
 * NetworkStream as SOAP. Receive's binder resolves only types from this assembly or string, so
 * every field type here must be one of those for a message to deserialize.
 */
using System;

namespace priteNo
{
    public enum OperateType
    {
        Web,
        Upgrade,
        Transfer
    }

    public enum OperateInfo
    {
        Send,
        Error,
        Success,
        SendAgain
    }

    /// <summary>
    /// SoapFormatter serializes the private fields by name, so renaming or retyping a field changes
    /// the wire form, and both ends must use the same definition.
    /// </summary>
    [Serializable]
    public class SocketData
    {
        private OperateType _operateType;                                                       // 操作种类
        private OperateInfo _operateInfo;                                                       // 操作信息（发送，确认信息）
        private string _connString;                                                             // 数据库连接字符串
        private string _clientIP;                                                               // 客户端IP
        private string _serverIP;                                                               // 服务器IP

        /// <summary>
        /// No argument is validated, and null strings are stored as given.
        /// </summary>
        public SocketData(OperateType operateType, OperateInfo operateInfo, string connString, string clientIP, string serverIP)
        {
            _operateType = operateType;
            _operateInfo = operateInfo;
            _connString = connString;
            _clientIP = clientIP;
            _serverIP = serverIP;
        }

        public OperateType OperateType
        {
            get
            {
                return _operateType;
            }
            set
            {
                _operateType = value;
            }
        }

        public OperateInfo OperateInfo
        {
            get
            {
                return _operateInfo;
            }
            set
            {
                _operateInfo = value;
            }
        }

        public string ConnString
        {
            get
            {
                return _connString;
            }
            set
            {
                _connString = value;
            }
        }

        public string ClientIP
        {
            get
            {
                return _clientIP;
            }
            set
            {
                _clientIP = value;
            }
        }

        public string ServerIP
        {
            get
            {
                return _serverIP;
            }
            set
            {
                _serverIP = value;
            }
        }
    }
}
