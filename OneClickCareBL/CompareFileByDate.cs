/*
 * Orders file paths by creation time, newest first, as a non-generic IComparer for sorts such as
 * Array.Sort.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.ServiceModel.Syndication;
using System.Runtime.Remoting;
using System.Collections;
using System.Management;
using WelbeLio;
using System.Security.Cryptography;

namespace OneClickCareBL
{
    public class CompareFileByDate : IComparer
    {
        public int Compare(object x, object y)
        {
            // Both arguments must be string paths, or the casts throw.
            FileInfo xInfo = new FileInfo((string)x);
            FileInfo yInfo = new FileInfo((string)y);

            DateTime xTime = xInfo.CreationTime;
            DateTime yTime = yInfo.CreationTime;

            // The arguments are swapped so that a later creation time sorts before an earlier one.
            return DateTime.Compare(yTime, xTime);

        }
    }
}
