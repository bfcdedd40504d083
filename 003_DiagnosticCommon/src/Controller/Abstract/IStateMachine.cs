/*
 * State machine contract whose AddState, AddHandler and Permit each return the machine, so setup
 * calls can be chained; ChangeStage applies a transition, with parameters defaulting to null, and
 * handlers receive an object array of the same shape.
 */
using System;

namespace Diagnostic.Common.Controller.Abstract
{
    public interface IStateMachine<TState, in TTransition>
    {
        TState PreviousState { get; }

        TState State { get; }

        void ChangeStage(TTransition transition, object[] parameters = null);

        IStateMachine<TState, TTransition> AddState(TTransition transition, TState state);

        IStateMachine<TState, TTransition> AddHandler(TState state, Action<object[]> handler);

        IStateMachine<TState, TTransition> Permit(TTransition transition, TState state);
    }
}
