/*
 * Supplies the three texts shown on the startup information form: a summary of how backups are
 * made, the safety rules, and a notice about checking backups and liability. Each method passes a
 * German and an English wording to L.T and returns its result, with no stored state, so calls can
 * be made in any order.
 */
namespace BackupStart {
    internal static class BackupStartInfo {
        /// <summary>
        /// StartupInfoForm shows this in a label 665 by 68 pixels without AutoSize, so longer
        /// wording is clipped rather than growing the label.
        /// </summary>
        public static string Summary() {
            return L.T("BackupStart erstellt vollständige, versionierte Ordner-Backups mit Robocopy. Es wird bewusst /E und nicht /MIR verwendet. Je nach Einstellung bleiben 1 bis 10 von BackupStart verwaltete Versionen erhalten.", "BackupStart creates complete, versioned folder backups with Robocopy. It deliberately uses /E rather than /MIR. Depending on your setting, 1 to 10 versions managed by BackupStart are retained.");
        }

        /// <summary>
        /// This is the longest text, so it gets the tallest label: 115 pixels with a border and
        /// 10-pixel padding.
        /// </summary>
        public static string Safety() {
            return L.T("Sicherheit: Das Backup-Ziel darf nicht im Quellordner liegen. Neue Versionen werden zunächst als unvollständig erstellt und erst nach einem erfolgreichen Robocopy-Lauf freigegeben. Automatisch gelöscht werden ausschließlich Ordner mit gültiger BackupStart-Kennung und passender Backup-Set-ID. Alte oder unbekannte Ordner bleiben erhalten.", "Safety: The backup destination must not be inside the source folder. New versions are initially created as incomplete and are finalized only after a successful Robocopy run. Only folders with a valid BackupStart marker and matching backup-set ID are deleted automatically. Legacy or unknown folders are retained.");
        }

        /// <summary>
        /// This goes in the last text label, also 68 pixels high, just above the checkbox.
        /// </summary>
        public static string Notice() {
            return L.T("Backups regelmäßig stichprobenartig prüfen. Freeware ohne Gewähr; Nutzung auf eigenes Risiko. Gesetzliche Haftung, insbesondere bei Vorsatz, grober Fahrlässigkeit sowie Schäden an Leben, Körper oder Gesundheit, bleibt unberührt.", "Verify backups regularly. Freeware without warranty; use at your own risk. Statutory liability, especially for intent, gross negligence, or injury to life, body, or health, remains unaffected.");
        }
    }
}
