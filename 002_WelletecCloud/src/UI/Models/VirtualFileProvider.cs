/*
 * Answers whether a path has an entry in an in-memory provider cache.
 */
using Serilog;
using Welletec.Cloud.Core;
using Welletec.Cloud.Data;
using Welletec.CrossCutting;
using Splat;
using System;
using System.Collections.Generic;

namespace Welletec.Cloud.UI.Models
{
    public class VirtualFileProvider : IVirtualFileProvider
    {
        List<string> ExcludedProviders = new List<string>() { "computer", "PelneVio" };
        Dictionary<string, string> _providerCache = new Dictionary<string, string>();

        char[] pathSplitter = new char[] { PathHelper.DirectorySeparatorChar, ' ', '_', '-', '#', '@' };


        public bool CheckIfProviderExists(string path)
        {
            try
            {
                // Only an exact key match counts; a null path makes ContainsKey throw
                // ArgumentNullException, which the catch turns into false.
                if (_providerCache.ContainsKey(path))
                    return true;
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }


    }
}
