/*
 * Lists the responses when criterion expansion needs post-processing: none, console, exception,
 * log.
 */
namespace DevExpress.Xpo.Helpers {
	public enum PersistentCriterionExpanderRequiresPostProcessingAction {
		None,
		WriteToConsole,
		ThrowException,
		WriteToLog
	}
}
