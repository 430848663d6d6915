/*
 * Immutable record for a stored document, optionally tied to another item by type and a nullable
 * id.
 */
namespace BoekhoudenApp.Core;

public sealed record BookDocument(
    int Id,
    DateTime DocumentDate,
    string Title,
    string LinkedType,
    int? LinkedId,
    string OriginalFileName,
    string StoredPath,
    string Notes);
