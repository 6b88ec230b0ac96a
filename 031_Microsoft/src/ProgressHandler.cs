/*
 * Callback type that the file ciphers invoke, with themselves as sender, after each progress
 * change.
 */
using System.Runtime.CompilerServices;

internal delegate void ProgressHandler(object sender, ProgressEventArgs e);
