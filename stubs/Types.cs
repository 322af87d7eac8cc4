// A plain stand-in for the Unity engine, not the engine: values, maths and inspector attributes.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float _x, float _y) {
            x = _x;
            y = _y;
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float _x, float _y, float _z) {
            x = _x;
            y = _y;
            z = _z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);

        public static Vector3 operator +(Vector3 _a, Vector3 _b) => new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z);
        public static Vector3 operator -(Vector3 _a, Vector3 _b) => new Vector3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z);
        public static Vector3 operator *(Vector3 _a, float _d) => new Vector3(_a.x * _d, _a.y * _d, _a.z * _d);
        public static Vector3 operator /(Vector3 _a, float _d) => new Vector3(_a.x / _d, _a.y / _d, _a.z / _d);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float _r, float _g, float _b, float _a = 1) {
            r = _r;
            g = _g;
            b = _b;
            a = _a;
        }

        public static Color white => new Color(1, 1, 1, 1);
    }

    public static class Mathf
    {
        public static float Lerp(float _a, float _b, float _t) {
            return _a + (_b - _a) * Math.Clamp(_t, 0, 1);
        }

        public static float MoveTowards(float _current, float _target, float _maxDelta) {
            return Math.Abs(_target - _current) <= _maxDelta ? _target : _current + Math.Sign(_target - _current) * _maxDelta;
        }
    }

    public class SerializeField : Attribute { }

    public class HideInInspector : Attribute { }

    /// <summary>
    /// The header text is dropped in this stub, while Unity's attribute keeps it in a header field.
    /// </summary>
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string _header) { }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string _tooltip) { }
    }

    public class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int _minLines, int _maxLines) { }
    }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName;
        public string menuName;
        public int order;
    }
}
