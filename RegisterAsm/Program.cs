/*
 * Registers or unregisters a .NET assembly for COM from the command line, taking an operation word
 * and a DLL path. Checks run in a fixed order: argument count, file existence, assembly load, then
 * the operation word. Each failure sets a distinct exit code and prints a matching "error=N" line,
 * so calling scripts can read either one.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace RegisterAsm
{
    class Program
    {
        public static void Main(string[] args)
        {
            string res = "";

            // Exactly two arguments are required: the operation word first, then the assembly
            // path.
            if (args.Length != 2)
            {
                Console.WriteLine("RegisterAsm 1.0");
                Console.WriteLine("");
                Console.WriteLine("Rejestrowanie new.dll:");
                Console.WriteLine("");
                Console.WriteLine("    RegisterAsm regasm new.dll");
                Console.WriteLine("");
                Console.WriteLine("Wyrejestrowanie new.dll:");
                Console.WriteLine("");
                Console.WriteLine("    RegisterAsm unregasm new.dll");
                Console.WriteLine("");
                Console.WriteLine("Kody wyjścia:");
                Console.WriteLine("");
                Console.WriteLine("0 - Sukces");
                Console.WriteLine("1 - Błędna liczba parametrów");
                Console.WriteLine("2 - Plik (parametr 1) nie istnieje");
                Console.WriteLine("3 - Błędny typ operacji (parametr 0)(parametry \"regasm\" lub \"unregasm\")");
                Console.WriteLine("4 - Exception RegistrationServices class method");
                Console.WriteLine("");
                Environment.ExitCode = 1;
                Console.WriteLine("error=1");
                return;
            }

            // The path is checked before the operation word, so a missing file with a bad word
            // still exits with 2.
            if (!File.Exists(args[1]))
            {
                Environment.ExitCode = 2;
                Console.WriteLine("error=2");
                return;
            }


            RegistrationServices regAsm = new RegistrationServices();

            try
            {
                // The assembly is loaded before the operation word is checked. A valid file that
                // fails to load therefore exits with 4, not 3.
                var asm = System.Reflection.Assembly.LoadFrom(args[1]);
                // string.Compare here is case-sensitive, so "RegAsm" falls through to exit code 3.
                if (string.Compare(args[0], "regasm") == 0)
                {
                    // SetCodeBase writes the DLL's path into the COM registration, so COM can find
                    // an assembly that is not in the GAC.
                    if (regAsm.RegisterAssembly(asm, AssemblyRegistrationFlags.SetCodeBase) == true)
                    {
                        
                        res = "Registered OK";
                    }
                    else
                    {
                        res = "Registration error";
                        Environment.ExitCode = 4;
                        Console.WriteLine("error=4");
                        return;
                    }

                }
                else if (string.Compare(args[0], "unregasm") == 0)
                {
                    
                    if (regAsm.UnregisterAssembly(asm))
                    {
                        res = "Unregistered OK";
                    }
                    else
                    {
                        res = "Unregistration error";
                        Environment.ExitCode = 4;
                        Console.WriteLine("error=4");
                        return;
                    }
                }
                else
                {
                    Environment.ExitCode = 3;
                    Console.WriteLine("error=3");
                    return;
                }
            }
            catch
            {
                // Any exception from loading, registering or unregistering gives exit code 4, the
                // same as a false return.
                Environment.ExitCode = 4;
                Console.WriteLine("error=4");
                return;
            }

            // Only a successful register or unregister reaches this line and prints its message.
            Console.WriteLine(res);
            Environment.ExitCode = 0;
        }
    }


}
