/*
 * Defines the five game modes as GameKind enum values.
 */
using System.Text.Json;
using VelreRa.Models;

namespace VelreRa.Services;

public enum GameKind { CarRace, BikeRace, SpaceMission, TreasureAdventure, BossChallenge }
