/*
 * Turns SRT subtitle text into Subtitle objects whose times are seconds from the start of the
 * video. Load walks the lines with a three-state machine: an integer index, then a time range,
 * then text lines until a blank line or the end of the file. Index and time lines that fail to
 * parse are skipped without changing state. A file that ends before an entry reaches its text adds
 * nothing for that entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class SRTParser
{
    public enum SRTReadState
    {
        Index,
        Time,
        Text
    }

    /// <summary>
    /// Loads a srt file based on a Text Asset, outputs a list of subtitles containing index, time, length and text
    /// Time is seconds since start of video
    /// </summary>
    /// <returns>List of subs in file order, each containing info about when to display it</returns>
    public static List<Subtitle> Load(TextAsset file)
    {
        if (file == null)
        {
            Debug.LogWarning("Subtitle file is null");
            return new List<Subtitle>();
        }

        // Splitting on CRLF, CR or LF gives the same lines whichever line endings the file uses.
        var dataLines = file.text.Split(new string[] {"\r\n", "\r", "\n"}, System.StringSplitOptions.None);

        SRTReadState state = SRTReadState.Index;
        List<Subtitle> Subtitles = new List<Subtitle>();

        int index = -1;
        
        double from = -1;
        double to = -1;

        string textToAdd = string.Empty;
        
        for (int i = 0; i < dataLines.Length; i++)
        {
            string line = dataLines[i];
            switch (state)
            {
                case SRTReadState.Index:

                    // Blank lines and anything else that is not an integer are passed over while
                    // looking for the next entry.
                    if (!int.TryParse(line, out int parsedIndex))
                    {
                        continue;
                    }

                    index = parsedIndex;
                    state = SRTReadState.Time;
                    break;

                case SRTReadState.Time:

                    // SRT writes milliseconds after a comma; a dot lets TimeSpan.TryParse read
                    // them. Example: '00:00:01,500 --> 00:00:04,000' gives From 1.5 and To 4.0.
                    line = line.Replace(',', '.');
                    string[] components = line.Split(new string[] {"-->"}, System.StringSplitOptions.None);
                    if (components.Length != 2 || !System.TimeSpan.TryParse(components[0], out var from1) || !System.TimeSpan.TryParse(components[1], out var to1))
                    {
                        continue;
                    }

                    from = from1.TotalSeconds;
                    to = to1.TotalSeconds;
                    state = SRTReadState.Text;
                    break;

                case SRTReadState.Text:

                    // Lines of one entry are joined with CRLF, so 'Hello' and 'World' become
                    // 'Hello\r\nWorld'.
                    if (textToAdd != string.Empty && line != string.Empty)
                    {
                        textToAdd += "\r\n";
                    }
                    
                    textToAdd += line;
                    
                    // A blank line closes the entry, and so does the file's last line, so a final
                    // entry with no trailing blank line is kept.
                    if (string.IsNullOrEmpty(line) || (i == dataLines.Length - 1))
                    {
                        Subtitles.Add(new Subtitle(index, from, to, textToAdd));
                        textToAdd = string.Empty;
                        state = SRTReadState.Index;
                    }

                    break;
            }
        }

        return Subtitles;
    }
}

public class Subtitle
{
    public int Index = -1;
    /// <summary>
    /// Derived in the constructor as To minus From, for example 4.0 - 1.5 = 2.5 seconds.
    /// </summary>
    public double Length = -1;
    public double From = -1;
    public double To = -1;
    public string Text;

    public Subtitle(int index, double from, double to, string text)
    {
        Index = index;
        From = from;
        To = to;
        Length = to - from;
        Text = text;
    }
}
