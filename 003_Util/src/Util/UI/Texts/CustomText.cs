/*
 * Provides a Text component whose setter rejects strings longer than MaxChara, throwing an
 * ArgumentException that names the GameObject, the length and the first ten characters. It also
 * provides a helper that left-pads a number with invisible zeros, so that numbers of different
 * widths line up.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Util.UI.Texts
{
    /// <summary> 配置するのにハードトラップになるかもしれない、文字数制限機能をつけたText </summary>
    public class CustomText : Text
    {
        public const int MaxChara = 16249;
        public override string text
        {
            set
            {
                // A null value makes the lifted comparison false, so null passes through to
                // base.text.
                if (MaxChara < value?.Length) { throw new ArgumentException(gameObject.name + "に表示する文字列が長すぎます(" + value.Length + "文字) " + nameof(text) + " = " + value.Substring(0, 10) + "(ry"); }
                // Equal text is not assigned again, so an unchanged value causes no redundant
                // update.
                if (base.text != value) { base.text = value; }
            }
        }

        /// <summary> マークアップで数値を左から指定した桁数までスペースで埋める（数字ごとにスペースの広さが違うので桁数指定なら見た目的に便利かと） </summary>
        public static string RichBlankFill(int value, int digit)
        {
            // A negative value or a non-positive digit count returns the plain number.
            if (digit <= 0 || value < 0) { return value.ToString(); }

            //今の数字の桁数をとって、出力したい桁数との差を0の数として出す。
            int nowDigit = value.ToString().Length;
            if (digit <= nowDigit) { return value.ToString(); }
            // The color tag is fully transparent, so the zeros take up width but stay unseen.
            // Example: value 42, digit 5, nowDigit 2, giving three hidden zeros followed by "42".
            return $"<color=#00000000>{new string('0', digit - nowDigit)}</color>" + value;
        }
    }
}
