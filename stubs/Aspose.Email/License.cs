// Stand-in for Aspose.Email's License: no licence file is shipped and no key exists, so setting a licence always
// fails, as the real library does without a licence file.
using System;

namespace Aspose.Email
{
    public class License
    {
        public void SetLicense(string licenseName)
        {
            throw new InvalidOperationException($"Cannot set the Aspose.Email licence '{licenseName}': no licence is available.");
        }
    }
}
