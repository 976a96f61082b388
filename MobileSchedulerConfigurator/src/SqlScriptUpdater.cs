/*
 * Loads SQL scripts embedded in this assembly and checks them for balanced block comments, closed
 * string literals and GO used alone on its line. It then splits them into GO-separated batches and
 * runs every batch on one connection inside one transaction, rolling back and showing a dialog
 * when any batch fails. The static entry points take the current and target versions from the
 * caller, while RunIfNeeded reads the current version from the database. A marker in
 * Exception.Data records that a failure was already shown, so the static wrapper does not report
 * it a second time. Every message goes through ShowOwnedMessage.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;

public class SqlScriptUpdater
{
    /// <summary>
    /// Key set in an exception's Data once a dialog has described that failure; only its presence
    /// is checked, by WasScriptExecutionErrorShown.
    /// </summary>
    private const string ScriptExecutionErrorShownKey = "SqlScriptUpdater.ScriptExecutionErrorShown";

    private readonly string _connectionString;
    private readonly string _scriptResourceName;
    /// <summary>
    /// Used only for the comparison in RunIfNeeded and for the number printed in success messages;
    /// it plays no part in choosing which batches run.
    /// </summary>
    private readonly int _targetScriptVersion;

    public SqlScriptUpdater(string connectionString, string scriptResourceName, int targetScriptVersion)
    {
        _connectionString = connectionString;
        _scriptResourceName = scriptResourceName;
        _targetScriptVersion = targetScriptVersion;
    }

    /// <summary>
    /// Version 478 in the database with a target of 478 stops at the first check with an
    /// information dialog and runs nothing.
    /// </summary>
    public void RunIfNeeded()
    {
        int currentVersion = GetCurrentScriptVersion();
        if (currentVersion >= _targetScriptVersion)
        {
            ShowOwnedMessage(string.Format("Baza danych ma już wersję {0}. Skrypt nie jest potrzebny.", currentVersion),
                            "Aktualizacja struktur", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        string script = LoadEmbeddedSql(_scriptResourceName);
        // A script that fails the check has already shown its own dialog, so this path returns
        // quietly, while ExecuteFromString throws instead.
        if (!ValidateSqlSyntax(script)) return;
        // Execution errors are shown and rethrown from inside this call, so the success message
        // below appears only after a commit.
        ExecuteSqlScriptWithGoBatches(script);

        ShowOwnedMessage(string.Format("Skrypt został zaktualizowany. Nowa wersja (wskazana w skrypcie): {0}.", _targetScriptVersion),
                        "Aktualizacja struktur", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Skips the version check. The progressUI is optional; without it the batches run with no
    /// progress display. A script that fails the check throws, after the check's own dialog.
    /// </summary>
    public void ExecuteFromString(string script, CALLENOR.IntegrationLibrary.Controls.IProgressUI progressUI = null)
    {
        if (!ValidateSqlSyntax(script))
        {
            var rejected = new InvalidOperationException("Skrypt nie przeszedł kontroli składni.");
            // The mark stops RunEmbeddedUpdateScript from adding a generic dialog on top of the
            // one ValidateSqlSyntax already showed.
            rejected.Data[ScriptExecutionErrorShownKey] = true;
            throw rejected;
        }

        if (progressUI != null)
        {
            ExecuteWithProgressUI(script, progressUI);
        }
        else
        {
            ExecuteSqlScriptWithGoBatches(script);
        }

        ShowOwnedMessage(string.Format("Skrypt został zastosowany. Nowa wersja (wskazana w skrypcie): {0}.", _targetScriptVersion),
                        "Aktualizacja struktur", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Reads the scalar result of the version query, which is the first column of the first row,
    /// and casts it to int.
    /// </summary>
    private int GetCurrentScriptVersion()
    {
        using (var conn = new SqlConnection(_connectionString))
        {
            conn.Open();
            using (var cmd = new SqlCommand("SELECT IntDbStrucVer FROM MOB_IntDbStrucVer", conn))
            {
                return (int)cmd.ExecuteScalar();
            }
        }
    }

    /// <summary>
    /// One transaction spans all batches, so a failure in a later batch also undoes the earlier
    /// ones. Each batch gets a 120-second command timeout.
    /// </summary>
    private void ExecuteSqlScriptWithGoBatches(string script)
    {
        var batches = SplitSqlScriptByGo(script);
        using (var conn = new SqlConnection(_connectionString))
        {
            conn.Open();
            using (var transaction = conn.BeginTransaction())
            {
                try
                {
                    foreach (var batch in batches)
                    {
                        if (string.IsNullOrWhiteSpace(batch))
                            continue;
                        using (var cmd = new SqlCommand(batch, conn, transaction))
                        {
                            cmd.CommandTimeout = 120;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The rollback runs before the dialog, and the dialog marks the exception
                    // before the rethrow, so callers receive the exception already flagged as
                    // shown.
                    transaction.Rollback();
                    ShowScriptExecutionError(ex);
                    throw;
                }
            }
        }
    }
    /// <summary>
    /// Porównuje aktualną wersję struktury (z Ralsavel DB) z docelową.
    /// Jeśli wersja niższa, uruchamia update skrypt absm_{targetVer}.
    /// </summary>
    /// <param name="connectionString">Connection string do aktualnego Ralsavel DB</param>
    /// <param name="currentVer">Aktualna wersja struktury z IntDbStrucVer</param>
    /// <param name="targetVer">Docelowa wersja (np. 478, 1119)</param>
    /// <param name="progressUI">Opcjonalne UI progress bar</param>
    /// <returns>True jeśli ok/brak update; False jeśli błąd aktualizacji</returns>
    public static bool RunAutoUpdateFromVersionGap(string connectionString, int currentVer, int targetVer, 
                                                    CALLENOR.IntegrationLibrary.Controls.IProgressUI progressUI = null)
    {
        // The resource name is built from the target version, so a target of 478 loads
        // CALLENOR.IntegrationLibrary.Update_absm_478.sql.
        return RunAutoUpdateFromVersionGap(connectionString, currentVer, targetVer, progressUI,
                                           GetMagUpdateResourceName(targetVer), "RALSAVEL Mag");
    }

    public static bool RunAutoUpdateFromVersionGap(string connectionString, int currentVer, int targetVer,
                                                    CALLENOR.IntegrationLibrary.Controls.IProgressUI progressUI,
                                                    string resourceName, string scriptDescription)
    {
        // When there is no version gap the method returns true without loading any resource,
        // showing only an information message.
        if (currentVer >= targetVer)
        {
            ShowOwnedMessage("Baza danych ma już aktualną strukturę.", "Aktualizacja struktur", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return true;
        }

        return RunEmbeddedUpdateScript(connectionString, targetVer, progressUI, resourceName, scriptDescription);
    }

    public static bool RunEmbeddedUpdateScript(string connectionString, int targetVer, 
                                                CALLENOR.IntegrationLibrary.Controls.IProgressUI progressUI,
                                                string resourceName, string scriptDescription)
    {
        // The script is loaded before the updater is created, so a missing resource lands in the
        // same catch as a failed batch and also yields false.
        try
        {
            string script = LoadEmbeddedSql(resourceName);
            var updater = new SqlScriptUpdater(connectionString, resourceName, targetVer);
            updater.ExecuteFromString(script, progressUI);
            return true;
        }
        catch (Exception ex)
        {
            // A failure not yet shown gets one generic dialog. It names scriptDescription, or the
            // resource name when that is null or empty. Either way, the method returns false
            // rather than throwing.
            if (!WasScriptExecutionErrorShown(ex))
            {
                string desc = string.IsNullOrEmpty(scriptDescription) ? resourceName : scriptDescription;
                ShowOwnedMessage("Błąd podczas automatycznej aktualizacji (" + desc + "):\n" + ex.Message,
                                "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }
    }

    public static string GetMagUpdateResourceName(int targetVer)
    {
        return string.Format("CALLENOR.IntegrationLibrary.Update_absm_{0}.sql", targetVer);
    }

    public static string GetBestUpdateResourceName(int targetVer)
    {
        return string.Format("CALLENOR.IntegrationLibrary.Update_Best_Mobile_ST_IntDbStrucVer{0}.sql", targetVer);
    }

    /// <summary>
    /// Lets callers test for a resource first, because the run methods treat a missing resource as
    /// an ordinary failure.
    /// </summary>
    public static bool EmbeddedSqlExists(string resourceName)
    {
        return Assembly.GetExecutingAssembly().GetManifestResourceInfo(resourceName) != null;
    }

    private static string LoadEmbeddedSql(string resourceName)
    {
        using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
        {
            if (stream == null)
                throw new InvalidOperationException("Nie znaleziono zasobu '" + resourceName + "'");
            // Resources are decoded as Windows code page 1250, so script files must be saved in
            // that encoding for non-ASCII text to survive.
            using (var reader = new StreamReader(stream, Encoding.GetEncoding(1250)))
            {
                return reader.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// Checks run in order: comment balance, then GO placement, then a USE warning; the first two
    /// stop the script with an error dialog.
    /// </summary>
    private bool ValidateSqlSyntax(string sql)
    {
        string blockError;
        if (!AreBlockCommentsBalanced(sql, out blockError))
        {
            ShowOwnedMessage(blockError, "Błąd składni", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }

        // The non-greedy match removes each comment up to its nearest closer. It runs after the
        // balance check, so every remaining opener has a closer.
        string cleanedSql = System.Text.RegularExpressions.Regex.Replace(sql, @"/\*.*?\*/", "", System.Text.RegularExpressions.RegexOptions.Singleline);
        // String literals and quoted names are emptied, their line breaks kept, so a "go" or "--" in
        // them is not read as code. Line comments are matched too, only so that they stay as they are.
        cleanedSql = System.Text.RegularExpressions.Regex.Replace(cleanedSql, @"--[^\r\n]*|'(?:[^']|'')*'|\[[^\]]*\]|""[^""]*""",
            m => m.Value.StartsWith("--") ? m.Value : System.Text.RegularExpressions.Regex.Replace(m.Value, @"[^\r\n]", ""));
        
        // Because literal line breaks were kept, the index of each split line matches the script's
        // real line, and the message reports it as i + 1.
        var lines = cleanedSql.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];
            var commentSplit = line.Split(new[] { "--" }, StringSplitOptions.None);
            // Only the text before the first "--" is checked, so "GO -- note" passes.
            string code = commentSplit[0];

            // The word-boundary match finds GO anywhere in the code part, but it passes only when
            // the trimmed part is exactly GO, so "SELECT 1 GO" or "GO 5" are rejected.
            if (System.Text.RegularExpressions.Regex.IsMatch(code, @"\bGO\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                if (!string.Equals(code.Trim(), "GO", StringComparison.OrdinalIgnoreCase))
                {
                    ShowOwnedMessage(string.Format("Nieprawidłowe użycie polecenia GO w linii {0}:\n\n{1}", i + 1, line),
                        "Błąd składni", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
        }


        // Tested on the raw script. This check only warns: after the dialog closes, the method
        // still returns true.
        if (System.Text.RegularExpressions.Regex.IsMatch(sql, @"\bUSE\s+\[?", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
        {
            ShowOwnedMessage("Skrypt zawiera polecenie USE, które może przerywać transakcję. Zweryfikuj poprawność.",
                "Ostrzeżenie", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        return true;
    }

    private bool AreBlockCommentsBalanced(string sql, out string error)
    {
        int openBlockComments = 0;
        int currentLine = 1;
        bool inString = false;
        bool inSingleLineComment = false;

        for (int j = 0; j < sql.Length; j++)
        {
            // The newline is counted before the line-comment skip, so line numbers stay right and
            // a line comment ends at its line break.
            if (sql[j] == '\n')
            {
                currentLine++;
                inSingleLineComment = false;
            }

            if (inSingleLineComment) continue;

            if (inString)
            {
                if (sql[j] == '\'')
                {
                    // A doubled apostrophe is an escaped quote: in 'it''s' the first of the pair
                    // does not close the literal, and j steps over the second.
                    if (j + 1 < sql.Length && sql[j + 1] == '\'') { j++; }
                    else { inString = false; }
                }
                continue;
            }

            // The line-comment check comes before the quote check, so an apostrophe after "--"
            // does not start a string. Inside a block comment neither starts anything.
            if (openBlockComments == 0 && j + 1 < sql.Length && sql[j] == '-' && sql[j + 1] == '-')
            {
                inSingleLineComment = true; j++; continue;
            }
            if (openBlockComments == 0 && sql[j] == '\'') { inString = true; continue; }
            // Openers are counted even inside a block comment, which is what gives the nesting
            // depth.
            if (j + 1 < sql.Length && sql[j] == '/' && sql[j + 1] == '*') { openBlockComments++; j++; continue; }
            
            if (j + 1 < sql.Length && sql[j] == '*' && sql[j + 1] == '/')
            {
                // A closer at depth zero is reported with the line it was found on.
                if (openBlockComments == 0) {
                    error = string.Format("Błąd składni w linii {0}: Znaleziono zamykający znacznik komentarza '*/' bez odpowiadającego mu otwarcia '/*'.", currentLine);
                    return false;
                }
                openBlockComments--; j++;
            }
        }

        // An unclosed comment is reported before an unclosed literal, and neither message carries
        // a line number.
        if (openBlockComments > 0) {
            error = "Błąd składni: Skrypt zawiera rozpoczęty komentarz blokowy '/*', ale brak mu zamknięcia '*/'.";
            return false;
        }
        if (inString) {
            error = "Błąd składni: Skrypt zawiera niezamknięty literał tekstowy (brakuje zamykającego apostrofu ').";
            return false;
        }
        error = null;
        return true;
    }

    /// <summary>
    /// Splits an SQL script into batches using a deterministic state-machine (FSM).
    /// It tracks four lexical contexts: normal text, string literals, block comments 
    /// and inline comments. 'GO' is only recognized as a separator if it appears 
    /// as standalone on a new line in the normal text context.
    /// Unterminated strings or block comments will safely consume the remainder.
    /// Empty batches are skipped.
    /// </summary>

    public IEnumerable<string> SplitSqlScriptByGo(string sql)
    {
        // Normalizacja znaków nowej linii, by uniknąć różnic pomiędzy platformami
        sql = sql.Replace("\r\n", "\n");

        // Each batch is a substring of the newline-normalized text. GO lines themselves never
        // become part of a batch.
        var batches = new List<string>();
        int lastBatchStart = 0;
        int i = 0;
        
        bool inString = false;
        bool inBlockComment = false;

        while (i < sql.Length)
        {
            if (inString)
            {
                if (sql[i] == '\'')
                {
                    if (i + 1 < sql.Length && sql[i + 1] == '\'')
                        i++; // Pomiń podwójny apostrof (literał)
                    else
                        inString = false;
                }
                i++;
                continue;
            }
            if (inBlockComment)
            {
                if (i + 1 < sql.Length && sql[i] == '*' && sql[i + 1] == '/')
                {
                    inBlockComment = false;
                    i++;
                }
                i++;
                continue;
            }

            // Tryb NORMAL
            if (sql[i] == '\'')
            {
                inString = true;
                i++;
                continue;
            }
            if (i + 1 < sql.Length && sql[i] == '/' && sql[i + 1] == '*')
            {
                inBlockComment = true;
                i += 2;
                continue;
            }
            // A line comment jumps to its newline and leaves i on it, so the next pass can still
            // test the following line for GO.
            if (i + 1 < sql.Length && sql[i] == '-' && sql[i + 1] == '-')
            {
                int nextLine = sql.IndexOf('\n', i);
                if (nextLine == -1) { i = sql.Length; continue; }
                i = nextLine; // Znak \n zostanie obsłużony w kolejnym obiegu pętli
                continue;
            }

            // Wykrywanie odizolowanego separatora GO w czystym tekście
            if (sql[i] == '\n' || i == 0)
            {
                // goStart is the first character of the line, and the batch is cut there, so the
                // preceding newline stays with the earlier batch.
                int goStart = (sql[i] == '\n') ? i + 1 : i;
                int j = goStart;
                
                // Pomijamy wcięcia (spacje/taby)
                while (j < sql.Length && char.IsWhiteSpace(sql[j])) j++;

                // char.IsWhiteSpace also skips newlines, so blank lines are crossed. For "x\n\n
                // go\n", the pass at index 1 finds "go" at 5, and the batch is "x\n".
                if (j + 1 < sql.Length && (sql[j] == 'G' || sql[j] == 'g') && (sql[j + 1] == 'O' || sql[j + 1] == 'o'))
                {
                    int after = j + 2;
                    // GO must be followed by the end of text, whitespace or "--"; "GOTO" and "GO;"
                    // do not split. The rest of a matching line is skipped.
                    if (after == sql.Length || char.IsWhiteSpace(sql[after]) || (after + 1 < sql.Length && sql[after] == '-' && sql[after + 1] == '-'))
                    {
                        string subBatch = sql.Substring(lastBatchStart, goStart - lastBatchStart);
                        if (!string.IsNullOrWhiteSpace(subBatch))
                            batches.Add(subBatch);

                        // Przeskakujemy wskaźnik na koniec obecnej linii 'GO' aby kontynuować bez tworzenia 'pustych' wsadów
                        int nextLine = sql.IndexOf('\n', j);
                        if (nextLine == -1) {
                            i = sql.Length;
                        } else {
                            i = nextLine;
                        }
                        // With no newline after GO, i becomes the text length, so this start lies
                        // past the end and the final block adds nothing.
                        lastBatchStart = i + 1; // Nowy wsad zaczyna się od przeskoczonej linii
                        // The next pass starts at this newline, so a GO on the very next line is
                        // found as well.
                        continue;
                    }
                }
            }


            i++;
        }

        // Text after the last GO becomes the final batch unless it is only whitespace.
        if (lastBatchStart < sql.Length)
        {
            string lastBatch = sql.Substring(lastBatchStart);
            if (!string.IsNullOrWhiteSpace(lastBatch))
                batches.Add(lastBatch);
        }

        return batches;
    }

    /// <summary>
    /// Follows the same single-transaction rule as ExecuteSqlScriptWithGoBatches. The bar maximum
    /// is the batch count, and after each batch the value is set to its 1-based position.
    /// </summary>
    public void ExecuteWithProgressUI(string script, CALLENOR.IntegrationLibrary.Controls.IProgressUI ui)
    {
        var batches = SplitSqlScriptByGo(script).ToList();
        using (SqlConnection conn = new SqlConnection(_connectionString))
        {
            conn.Open();
            using (SqlTransaction transaction = conn.BeginTransaction())
            {
                try
                {
                    int totalBatches = batches.Count;
                    // The bar is shown inside the try block, so finally hides it even when the
                    // first batch fails. Hiding comes after the rollback and the error dialog.
                    ui.ShowProgressBar();
                    ui.SetProgressMax(totalBatches);

                    for (int i = 0; i < totalBatches; i++)
                    {
                        var batch = batches[i];
                        if (string.IsNullOrWhiteSpace(batch))
                            continue;

                        using (var cmd = new SqlCommand(batch, conn, transaction))
                        {
                            cmd.CommandTimeout = 120;
                            cmd.ExecuteNonQuery();
                        }
                        ui.SetProgressValue(i + 1);
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    ShowScriptExecutionError(ex);
                    throw;
                }
                finally
                {
                    ui.HideProgressBar();
                }
            }
        }
    }

    /// <summary>
    /// Returns false for null, so callers need no separate null test.
    /// </summary>
    private static bool WasScriptExecutionErrorShown(Exception ex)
    {
        return ex != null && ex.Data.Contains(ScriptExecutionErrorShownKey);
    }

    /// <summary>
    /// The mark is set before the dialog opens. Callers rethrow this same exception object, so the
    /// mark travels with it up to RunEmbeddedUpdateScript.
    /// </summary>
    private static void ShowScriptExecutionError(Exception ex)
    {
        ex.Data[ScriptExecutionErrorShownKey] = true;
        ShowOwnedMessage(
            "Nie udało się wgrać skryptów integracyjnych. Aktualizacja została wycofana.\r\n\r\n" +
            "Zamknij konfigurator, uruchom Ralsavel Update i zainstaluj dostępne aktualizacje, a następnie ponów operację.\r\n\r\n" +
            "Szczegóły błędu:\r\n" + ex.Message,
            "Błąd aktualizacji struktur",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error);
    }

    /// <summary>
    /// Walks OpenForms from last to first and uses the first undisposed form as owner, or none when
    /// no such form exists. When called from another thread, Invoke shows the dialog on the owner's
    /// thread and waits for its result.
    /// </summary>
    private static DialogResult ShowOwnedMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        Form owner = null;
        for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
        {
            Form form = Application.OpenForms[i];
            if (form != null && !form.IsDisposed)
            {
                owner = form;
                break;
            }
        }

        if (owner != null && !owner.IsDisposed)
        {
            if (owner.InvokeRequired)
            {
                return (DialogResult)owner.Invoke(new Func<DialogResult>(() =>
                    MobileSchedulerConfigurator.MessageWindow.Show(caption, text, buttons, icon, owner)));
            }
            return MobileSchedulerConfigurator.MessageWindow.Show(caption, text, buttons, icon, owner);
        }

        return MobileSchedulerConfigurator.MessageWindow.Show(caption, text, buttons, icon);
    }
}
