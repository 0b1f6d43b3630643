/*
 * Mutable default height and width for the pending image, both 30.
 */
using System;

namespace NorsaLix.BaseKit
{
    public static class AlarmFeedbackDefaultSettings
    {
        public static Double PendingImageHeight = 30;
        public static Double PendingImageWidth = 30;

    }
}
