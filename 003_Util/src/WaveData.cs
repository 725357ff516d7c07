/*
 * Parses one wave row from the wave CSV into a read-only struct with its stage, wave number, boss
 * flag, up to three enemy ids and a background string.
 */
using System.Collections.Generic;

public struct WaveData
{
    public enum WaveColumn
    {
        StageId,
        WaveId,
        IsBoss,
        Enemy_1,
        Enemy_2,
        Enemy_3,
        BG
    }

    public const string CSVPath = "CSV/WaveData";
    public readonly short StageId;
    public readonly byte WaveId;
    public readonly byte IsBoss;
    public readonly List<short> Enemys;
    public readonly string BG;

    public WaveData(List<string> row)
    {
        StageId = short.Parse(row[(int)WaveColumn.StageId]);
        WaveId = byte.Parse(row[(int)WaveColumn.WaveId]);
        // An empty boss cell means 0, and a non-numeric cell throws.
        IsBoss = string.IsNullOrEmpty(row[(int)WaveColumn.IsBoss]) ? (byte)0 : byte.Parse(row[(int)WaveColumn.IsBoss]);
        Enemys = new List<short>();
        for (int i = (int)WaveColumn.Enemy_1; i <= (int)WaveColumn.Enemy_3; i++)
        {
            // The first empty enemy cell ends the list, so cells "5", "", "7" give only [5].
            if (string.IsNullOrEmpty(row[i]))
            {
                break;
            }

            Enemys.Add(short.Parse(row[i]));
        }
        BG = row[(int)WaveColumn.BG];
    }
}
