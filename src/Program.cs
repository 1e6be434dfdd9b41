using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BuildResourcesList
{
    class Program
    {
        /// <summary>
        /// Read once at startup; a missing "Extension" setting throws before Main runs.
        /// </summary>
        static string[] extensions = ConfigurationManager.AppSettings["Extension"].Split(',');
        static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("参数不正确");
                return;
            }

            String configPath = args[0];
            String configFile = Path.Combine(configPath, args[1]);

            if (!Directory.Exists(configPath))
            {
                Console.WriteLine("源路径不正确");
                return;
            }

            // The old manifest is deleted before the walk so that it is not listed in itself;
            // Directory.GetFiles would otherwise pick it up from the root folder.
            Console.WriteLine("删除老资源" + configFile);
            if (File.Exists(configFile))
            {
                File.Delete(configFile);
            }

            StringBuilder sb = new StringBuilder();
            Console.WriteLine("开始循环" + configPath);
            ForeachFile(configPath, configPath, sb);

            File.WriteAllText(configFile, sb.ToString());
        }

        static void ForeachFile(string configPath, string path, StringBuilder sb)
        {
            try
            {
                String[] files = Directory.GetFiles(path);
                foreach (String p in files)
                {
                    bool isOk = true;
                    if (p.Contains("."))
                    {
                        foreach (String s in extensions)
                        {
                            // Compares from the last dot, so "a.tar.gz" is matched against ".gz";
                            // configured entries must include the leading dot.
                            if (p.ToLower().Substring(p.ToLower().LastIndexOf(".", StringComparison.Ordinal)) == s.ToLower())
                            {
                                Console.WriteLine(p + "\t" + s);
                                isOk = false;
                            }
                        }
                    }

                    if (isOk)
                    {
                        var configFilePath = p.Substring(configPath.Length).Replace("\\", "/");
                        int len;
                        // Each line is "path<TAB>md5<TAB>size", with the MD5 as 32 lowercase hex
                        // characters and the size in bytes.
                        var line = configFilePath + "\t" + ReadFileToMd5(p, out len) + "\t" + len;
                        sb.AppendLine(line);
                        Console.WriteLine(line + "\n");
                    }
                }

                String[] dics = Directory.GetDirectories(path);
                foreach (String p in dics)
                {
                    // Skips any folder whose path below the source folder has a segment starting
                    // with a dot, including its whole subtree.
                    String dic = p.Substring(configPath.Length);
                    if (!dic.StartsWith(".") && !dic.Contains("/.") && !dic.Contains("\\."))
                        ForeachFile(configPath, p, sb);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                throw e;
            }
        }

        static string ReadFileToMd5(string fpath, out int fileSize)
        {
            // Loads the whole file into memory, so the size is limited to what an int and one
            // array can hold.
            byte[] dt = File.ReadAllBytes(fpath);
            fileSize = dt.Length;
            using MD5CryptoServiceProvider md5CSP = new MD5CryptoServiceProvider();
            byte[] datas = md5CSP.ComputeHash(dt);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < datas.Length; i++)
            {
                sb.Append(datas[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
