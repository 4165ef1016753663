/*
 * Row shape returned by Pr_PerformanceStatisticsGet: KnownAs, optional year, month and day parts,
 * a measure label and an optional total.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core.Objects;

namespace Lannera.Afx.Services.Performance.Entities
{
    public class Pr_PerformanceStatisticsGet_Result
    {
        public string KnownAs { get; set; }
        public Nullable<int> Year { get; set; }
        public Nullable<int> Month { get; set; }
        public Nullable<int> Day { get; set; }
        public string Measure { get; set; }
        public Nullable<long> Total { get; set; }
    }
}
