/*
 * Defines a field attribute that stores an integer size, a helper for the rounded millisecond gap
 * between two DateTimes, and a Unity camera component. The component keeps orthographic size times
 * aspect constant. Start applies the stored reference pair to the camera's current aspect, so only
 * values set before Start runs take effect.
 */
using UnityEngine;
using System;

//属性和特性用来定义自定义属性信息，它可以存储额外声明代码

//这个特性用来修饰目标
//这个特性用来控制特性是否可以在程序中继承
[AttributeUsage(AttributeTargets.Field, Inherited = true)]  
public class MyAttribute : System.Attribute
{
    private int m_iSize;
    public int SizeConst
    {
        get
        {
            return m_iSize;
        }
        set
        {
            m_iSize = value;
        }
    }

    public MyAttribute(int size)
    {
        m_iSize = size;
    }
}


public class TimeUtil
{
    public static long differenceTime(DateTime beforeTime, DateTime afterTime)
    {
        // Ties round away from zero, so 1.5 ms becomes 2; the result is negative when afterTime is
        // earlier than beforeTime.
        return (long)Math.Round(afterTime.Subtract(beforeTime).TotalMilliseconds, MidpointRounding.AwayFromZero);
    }
}

namespace New.PokerUtil
{
    [Obsolete]
    public class AdaptiveUtil : MonoBehaviour {
        //Only support orthographic Mode Now;
        public Camera m_camera;
        //c=b*r/a
        public float m_fOrthographicSize;
        public float m_fOrthographicAspect;

        // Use this for initialization
        void Start () {
            m_camera.orthographicSize = GetOrthographicSize(m_camera.aspect);
        }

        public void InitOrthographic(float fSize, float fASpect)
        {
            m_fOrthographicSize = fSize;
            m_fOrthographicAspect = fASpect;

            Debug.Log(this.m_fOrthographicSize);
            Debug.Log(this.m_fOrthographicAspect);
        }

        public float GetOrthographicSize(float fAspect)
        {
            // Size 5 at reference aspect 1.0 on a 2.0 screen gives 2.5, so visible width stays 5.
            return m_fOrthographicSize * m_fOrthographicAspect / fAspect;
        }
    }
}
