/*
 * Static wrappers over the Toast LogNCrash SDK: init initializes it, setUserId tags logs with the
 * HSPCore member number, and sendInfo sends a message with or without an exception.
 */
using System;
using UnityEngine;

using Toast.LogNCrash;
using Toast.LogNCrash.Implementation;

public class lcLogNCrash
{
    public static void sendInfo(string msg, Exception ex)
    {
        LogNCrash.SendInfo(msg, ex);
    }

    public static void sendInfo(string msg)
    {
        LogNCrash.SendInfo(msg);
    }

    public static void init()
    {
        //성공여부체크.
        Result ResultCode = LogNCrash.Initialize();
    }

    public static void setUserId()
    {
        //유저 번호 세팅하기.
        LogNCrash.SetUserID(HSPCore.GetInstance().GetMemberNo().ToString());
    }
}
