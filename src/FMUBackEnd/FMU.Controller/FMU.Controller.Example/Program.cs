/*
 * Command-line entry that encrypts or decrypts one file with EncryptFile, prints the boolean
 * result and exits 0 on success, 1 otherwise.
 */
using System;
using FMU.Controller.EncryptFile;

if (args.Length != 3 || (args[0] != "encrypt" && args[0] != "decrypt"))
{
    Console.WriteLine("usage: encrypt|decrypt <source> <target>");
    return 1;
}

// Sets up log4net console logging before EncryptFile runs.
log4net.Config.BasicConfigurator.Configure();
EncryptFile encryptFile = new EncryptFile();
bool bResult = args[0] == "encrypt"
    ? encryptFile.EncryptDataFile(args[1], args[2])
    : encryptFile.DecryptDataFile(args[1], args[2]);
Console.WriteLine(bResult);
return bResult ? 0 : 1;
