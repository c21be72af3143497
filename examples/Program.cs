using System;
using System.IO;

// Writes the user code file with InstallHelper and prints where it went and what it holds.
class Program
{
    static void Main()
    {
        Viper.InstallHelper.CreateUserCode();
        string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Viper\UserCode.dat";
        Console.WriteLine(path);
        Console.WriteLine(File.ReadAllText(path));
    }
}
