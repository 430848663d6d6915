/*
 * Immutable record of one booked transaction: invoice data, an optional payment date, ledger
 * number, VAT rate, and gross, VAT and net amounts.
 */
using System;

namespace BoekhoudenApp.Core;

public sealed record BookTransaction(
  int Id,
  TransactionType Type,
  DateTime InvoiceDate,
  DateTime? PaymentDate,
  string InvoiceNumber,
  string RelationName,
  string Description,
  int LedgerNumber,
  decimal VatRate,
  decimal GrossAmount,
  decimal VatAmount,
  decimal NetAmount,
  string BankStatementNumber);
