/*
 * Declares a download of several items by id, with its progress reported through an observable.
 */
using System;
using System.Collections.Generic;

namespace CalvaVio
{
	public interface IQuizLogic
	{
		IObservable<QuizLogicProgressInfo> Download(List<int> ids);
	}
}
