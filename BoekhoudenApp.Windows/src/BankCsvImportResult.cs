/*
 * Immutable result pairing a read-only list of bank mutations with warning text.
 */
using BoekhoudenApp.Core;
using System.Collections.Generic;

namespace BoekhoudenApp.Windows;

/// <summary>
/// Record equality compares the mutation list by reference, not by contents.
/// </summary>
public sealed record BankCsvImportResult(
    IReadOnlyList<BankMutation> Mutations,
    string WarningText);
