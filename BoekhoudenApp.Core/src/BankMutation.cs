/*
 * Immutable records: one bank statement line, which defaults to status "Open" with no import key
 * or link, and the imported and skipped counts of an import.
 */
using System;

namespace BoekhoudenApp.Core;

public sealed record BankMutation(
  int Id,
  DateTime Date,
  string CounterAccount,
  string Name,
  string Description,
  string Iban,
  string Code,
  decimal Debit,
  decimal Credit,
  string ImportKey = null,
  string Status = "Open",
  string LinkedType = null,
  int? LinkedId = null);

public sealed record BankImportResult(int ImportedCount, int SkippedCount);
