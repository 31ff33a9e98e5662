/*
 * Describes a replay for the REST API: name, duration in both ticks and seconds, mod, map, format
 * version, and its players with team, race, slot type and accusation entries. WinnerTeam is
 * nullable, so a replay can carry no winner.
 */
using Communication.Enums;
using System;
using System.Text.Json.Serialization;

namespace Communication.RESTAPI
{
    public class ReplayInfoPlayer
    {
        public string Name { get; set; }
        public int Team { get; set; }
        public string Race { get; set; }
        public ReplayPlayerType Type { get; set; }
        public AccusationInfo[] AccusationInfo { get; set; }
    }
    public class ReplayInfoResponse
    {
        public string Name { get; set; }
        public int TicksDuration { get; set; }
        public double SecondsDuration { get; set; }
        public string Mod { get; set; }
        public ReplayInfoPlayer[] Players { get; set; }
        public int? WinnerTeam { get; set; }
        public string MapName { get; set; }
        public ReplayVersion Version { get; set; }
    }
}
