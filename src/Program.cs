/*
 * Removes one installed application from the folder the uninstaller runs in. Main first checks
 * that the folder's own name matches an AppDirs entry, ignoring case. It then takes the first
 * AppNames entry that has a matching .exe beside it. Next it deletes the uninstall registry key
 * under LocalMachine, the desktop shortcuts and the Start menu folder. Last, it hands deletion of
 * the install folder to a delayed cmd.exe process. Any failing step prints its message, waits for
 * a key and returns, so all later steps are skipped.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace uninstall
{
    internal class Program
    {
        // Массивы возможных имен приложений и директорий запуска
        private static readonly string[] AppNames = { "Melissa", "IRIS", "Kaktus", "KIWI", "Repey", "Gara", "KIWI-Viewer", "KIWI-Monitor", "KIWI-61850" };
        /// <summary>
        /// Only the last segment of the launch path is matched against AppDirs. AppNames order
        /// decides which application wins if several listed .exe files exist, because the first
        /// match ends the search.
        /// </summary>
        private static readonly string[] AppDirs = { "Melissa", "IRIS", "Kaktus", "KIWI", "Repey", "Gara", "KIWI-Viewer", "KIWI-Monitor", "KIWI-61850" };

        // Путь для удаления записей в реестре
        private static readonly string RegistryUninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        static void Main(string[] args)
        {
            // Проверяем, откуда запускается программа
            string currentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Console.WriteLine($"Директория запуска деинсталятора: {currentDir}");

            // Проверяем, что запущено из директории одного из доступных приложений.
            string dirName = Path.GetFileName(currentDir);

            // For example, a launch path ending in \kiwi gives dirName "kiwi", which equals "KIWI"
            // when case is ignored.
            bool isKnownDir = false;
            foreach (string appDir in AppDirs)
            {
                if (string.Compare(dirName, appDir, true) == 0)
                {
                    isKnownDir = true;
                    break;
                }
            }

            if (!isKnownDir)
            {
                Console.WriteLine("Подозрительное расположение деинсталятора. Деинсталяция прервана");
                Console.WriteLine("Нажмите любую клавишу для продолжения...");
                Console.ReadKey();
                return;
            }

            // Проверяем, какое приложение было найдено
            string appName = String.Empty;
            foreach (string aName in AppNames)
            {
                // The extension is appended after Combine, so for "KIWI" the file checked is
                // currentDir\KIWI.exe.
                if (File.Exists(Path.Combine(currentDir, aName) + ".exe"))
                {
                    appName = aName;
                    break;
                }
            }

            // appName stays empty only when none of the listed .exe files is present.
            if (String.IsNullOrEmpty(appName))
            {
                Console.WriteLine("Не найдено ни одного известного приложения. Деинсталяция прервана");
                Console.WriteLine("Нажмите любую клавишу для продолжения...");
                Console.ReadKey();
                return;
            }

            Console.WriteLine($"Имя приложения: {appName}");

            // Удаляем записи из реестра
            try
            {
                string uninstallPath = RegistryUninstallPath + appName;
                Console.WriteLine($"Удаление записи в реестре: {uninstallPath}");
                // The key is opened only to test whether it exists. A null result means nothing is
                // deleted and no error is raised. Failing to open HKLM for writing throws into the
                // catch below and stops the uninstall.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(uninstallPath, true))
                {
                    if (key != null)
                    {
                        Registry.LocalMachine.DeleteSubKeyTree(uninstallPath);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Ошибка при удалении записей из реестра: {ex.Message}");
                Console.WriteLine("Нажмите любую клавишу для продолжения...");
                Console.ReadKey();
                return;
            }

            // Удаляем ярлыки
            try
            {
                // На рабочем столе
                DeleteShortcut(appName);
                // This exact-case comparison works because appName is always copied from the
                // AppNames array.
                if (appName == "KIWI")
                {
                    // Для KIWI также удаляем ярлык KIWI-Viewer
                    DeleteShortcut("KIWI-Viewer");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Произошла ошибка при удалении ярлыка: {ex.Message}");
                Console.WriteLine("Нажмите любую клавишу для продолжения...");
                Console.ReadKey();
                return;
            }

            try
            {
                // В меню Пуск
                string startMenuPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), @"Programs\MT", appName);
                Console.WriteLine($"Удаление ярлыка из меню Пуск: {startMenuPath}");
                if (Directory.Exists(startMenuPath))
                    Directory.Delete(startMenuPath, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Произошла ошибка при удалении ярлыка: {ex.Message}");
                Console.WriteLine("Нажмите любую клавишу для продолжения...");
                Console.ReadKey();
                return;
            }

            try
            {
                // Директория приложения занята деинсталятором, поэтому удаляем её отдельным процессом с задержкой
                Console.WriteLine($"Удаление директории приложения: {currentDir}");
                ProcessStartInfo psi = new ProcessStartInfo();
                // choice - ожидает возможного нажатия Y, но с таймаутом в 1 сек
                // rd /s /q - удаление всех файлов и папок
                psi.Arguments = $"/C echo deleting application files... & choice /C Y /N /D Y /T 1 & rd /s /q \"{currentDir}\"";
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.CreateNoWindow = true;
                psi.FileName = "cmd.exe";
                if (Environment.OSVersion.Version.Major >= 6) // Если OS - Vista или выше
                {
                    // The shell then starts cmd.exe elevated. If the elevation prompt is declined,
                    // Process.Start throws and the catch below reports the error.
                    psi.Verb = "runas"; // Статус админа
                }
                // Main does not wait for cmd.exe and ends right after this call, which frees the
                // folder for the delayed rd.
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Произошла ошибка при удалении директории: {ex.Message}");
                Console.WriteLine("Нажмите любую клавишу для продолжения...");
                Console.ReadKey();
                return;
            }
        }
       
        // Метод для удаления ярлыка на рабочем столе
        private static void DeleteShortcut(string shortcutName)
        {
            // Only a .lnk named exactly after shortcutName on the current user's desktop is
            // removed. A missing file is skipped without error.
            string shortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"{shortcutName}.lnk");
            Console.WriteLine($"Удаление ярлыка на рабочем столе: {shortcutPath}");
            if (File.Exists(shortcutPath))
                File.Delete(shortcutPath);
        }
    }
}
