/*
 * A signature pad whose state is read through delegates assigned by other code; IsBlank and
 * SignaturePath just invoke IsBlankFunc and GetImagePathFunc, so those must be set before either
 * property is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Views
{
    public class SignaturePadView : View
    {
        public Func<bool> IsBlankFunc;

        public Func<Stream> GetImageFunc;

        public Func<IEnumerable<DrawPoint>> GetDrawPointsFunc;
        public Func<string> GetImagePathFunc;
        public bool IsBlank => IsBlankFunc.Invoke();

        public string SignaturePath => GetImagePathFunc.Invoke();

        /// <summary>
        /// One point of the drawn signature, given as float X and Y coordinates.
        /// </summary>
        public class DrawPoint
        {
            public float X
            {
                get;
                set;
            }

            public float Y
            {
                get;
                set;
            }

            public DrawPoint()
            {
            }

            public DrawPoint(float x, float y)
            {
                X = x;
                Y = y;
            }
        }
    }
}
