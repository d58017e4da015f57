using System;
using System.Net.Sockets;
using New.PokerCommon.Net.Interface;
using UnityEngine;

namespace New.PokerCommon.Net
{
  // socket Dispatcher 接收部分
  public partial class SocketDispatcher
  {
    // 当前连接的接收缓存，每次连接新建
    private byte[] m_receiveBuf = null;

    // 接收回调
    private void ReceiveCallBack(IAsyncResult ar)
    {
      // The buffer given to BeginReceive comes back as the async state. A read of a connection
      // that Close or ChangeConnect has closed, or Connect has replaced, is dropped unlogged,
      // so it cannot close the new one.
      byte[] buf = (byte[])ar.AsyncState;
      if (buf != m_receiveBuf)
      {
        return;
      }
      int iLen = 0;
      try
      {
        iLen = m_socket.EndReceive(ar);
      }
      catch (Exception e)
      {
        Debug.Log(e.ToString());
      }

      // 连接关闭或读失败，连接已被替换时不再处理
      if (iLen <= 0)
      {
        if (buf == m_receiveBuf)
        {
          ExceptClose();
        }
        return;
      }

      // 代理的应答
      if (JudgeProxyReceive(buf))
      {
        return;
      }

      if (m_data.PushData(buf, iLen) == -1)
      {
        ExceptClose();
        return;
      }

      byte[] pack = m_data.GetData();
      while (null != pack)
      {
        // 解密
        if (m_aesDec.IsDec())
        {
          pack = m_aesDec.Decrypt(pack);
        }
        // 逻辑解包
        int iMsgType = m_logicData.UnPack(pack);
        m_queMsg.Add(new Decompression(iMsgType, pack, pack.Length));
        pack = m_data.GetData();
      }

      try
      {
        m_socket.BeginReceive(buf, 0, buf.Length, SocketFlags.None, new AsyncCallback(ReceiveCallBack), buf);
      }
      catch (Exception e)
      {
        Debug.Log(e.ToString());
        ExceptClose();
      }
    }
  }
}
